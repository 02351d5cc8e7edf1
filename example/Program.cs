/*
 * Runs one library job chosen by the first command-line argument, passing the remaining arguments
 * to it as file names or name=value pairs. regress shows a dialog for inputs and a destination and
 * maps each input to an .xml output there. check writes an HTML report of simulation checks.
 * distributions reads feed compositions from result XML and shows them in a window. evaluate loads
 * a regression file, sets its inputs and prints each output. Every job logs through ConsoleLog; an
 * unknown or incomplete command prints usage and returns 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml.XPath;
using BelneLia.Ethylene;
using BelneLia.Ethylene.Furnace;

namespace Example
{
    /// <summary>
    /// The host program's part: starts each job of the library from the command line.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Writes each library message to standard output as "Type: text", so each job's messages
        /// appear on the console.
        /// </summary>
        private class ConsoleLog : IMessage
        {
            public void Log(MessageType messageType, string message)
            {
                Console.WriteLine("{0}: {1}", messageType, message);
            }
        }

        [STAThread]
        private static int Main(string[] args)
        {
            // Has to run before any form or control is created, or visual styles are not applied
            // to them.
            Application.EnableVisualStyles();
            List<string> files = new List<string>(args);
            // With no arguments the command is null, so no case matches and Main prints usage and
            // returns 1.
            string command = files.Count > 0 ? files[0] : null;
            if (files.Count > 0)
            {
                files.RemoveAt(0);
            }
            switch (command)
            {
                case "regress":
                    Regress(files);
                    return 0;
                case "check":
                    // check needs the report path and at least one simulation file; "check r.html"
                    // alone breaks out to the usage text.
                    if (files.Count < 2)
                    {
                        break;
                    }
                    Check(files[0], files.GetRange(1, files.Count - 1));
                    return 0;
                case "distributions":
                    Distributions(files);
                    return 0;
                case "evaluate":
                    if (files.Count < 1)
                    {
                        break;
                    }
                    // Only the regression file is required; with just that, GetRange(1, 0) gives
                    // an empty list, so every input keeps its default.
                    Evaluate(files[0], files.GetRange(1, files.Count - 1));
                    return 0;
            }
            Console.WriteLine("usage: Example.exe regress [simulation files...] | check <report.html> <simulation files...> | distributions <simulation files...> | evaluate <regression file> name=value...");
            return 1;
        }

        private static void Regress(List<string> files)
        {
            using (ProcessFiles dialog = new ProcessFiles())
            {
                dialog.SetFiles(files);
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                if (dialog.ClearFirst)
                {
                    // ClearFirst removes earlier results and their logs from the destination
                    // before the new run writes there.
                    foreach (string pattern in new[] { "*.xml", "*.xml.log" })
                    {
                        foreach (string old in Directory.GetFiles(dialog.Destination, pattern))
                        {
                            File.Delete(old);
                        }
                    }
                }
                List<string> inputs = dialog.GetFiles();
                List<string> outputs = new List<string>();
                foreach (string input in inputs)
                {
                    // Input "runs\naphtha.sim" becomes "<destination>\naphtha.xml"; outputs[i] is
                    // built in the same order as inputs[i].
                    outputs.Add(Path.Combine(dialog.Destination, Path.GetFileNameWithoutExtension(input) + ".xml"));
                }
                RegressionProcessing.Show(null, inputs, outputs, false, new ConsoleLog());
            }
        }

        private static void Check(string report, List<string> files)
        {
            using (RegressionCheck check = new RegressionCheck("Simulation check", null))
            {
                RegressionProcessing.CheckSimulations(check, files);
                using (Stream html = check.Html(new ConsoleLog()))
                {
                    // When Html returns null no report file is created, but ShowDone still runs.
                    if (html != null)
                    {
                        using (FileStream stream = File.Create(report))
                        {
                            html.CopyTo(stream);
                        }
                    }
                }
                check.ShowDone(null);
            }
        }

        private static void Distributions(List<string> files)
        {
            // Each feedstock's feed composition, from its first OK run; a component a feed lacks is 0.
            ComponentDistributions data = new ComponentDistributions();
            List<string> feedstocks = new List<string>();
            foreach (string file in files)
            {
                XPathNodeIterator results = new XPathDocument(file).CreateNavigator().Select("//simulationResult");
                while (results.MoveNext())
                {
                    string feedstock = results.Current.GetAttribute("feedstockName", "");
                    // Selects the first spyroRun whose result is OK, then every attribute of its
                    // fullAnalysis; each attribute name is a component and its value that feed's
                    // amount. A result with no OK run adds no values, but its feedstock is still
                    // listed.
                    XPathNodeIterator values = results.Current.Select("spyroRun[@result='OK'][1]/inputs/fullAnalysis/@*");
                    while (values.MoveNext())
                    {
                        if (!data.ContainsKey(values.Current.Name))
                        {
                            data.Add(values.Current.Name, new ComponentDistribution());
                        }
                        // A feedstock name seen again overwrites its earlier value for that
                        // component.
                        data[values.Current.Name][feedstock] = values.Current.ValueAsDouble;
                    }
                    feedstocks.Add(feedstock);
                }
            }
            // Pads every component with 0 for feeds that lack it: if A has CH4 and C2H6 but B only
            // CH4, C2H6 gets B = 0.
            foreach (ComponentDistribution distribution in data.Values)
            {
                foreach (string feedstock in feedstocks)
                {
                    if (!distribution.ContainsKey(feedstock))
                    {
                        distribution.Add(feedstock, 0.0);
                    }
                }
            }
            using (Form form = new Form())
            {
                ComponentDistributionControl control = new ComponentDistributionControl();
                control.Dock = DockStyle.Fill;
                form.Text = "Component distributions";
                form.ClientSize = control.Size;
                form.Controls.Add(control);
                // Filled once the window exists: under Mono a ListView sorts only then.
                form.Load += delegate
                {
                    control.SetDistributions(data);
                    List<string> blend1 = new List<string>(), blend2 = new List<string>();
                    control.FindRecommendedBlends(blend1, blend2);
                    // blend1 and blend2 are read as parallel lists: entry i of each forms one
                    // pair.
                    for (int i = 0; i < blend1.Count; i++)
                    {
                        Console.WriteLine("Recommended blend: {0} + {1}", blend1[i], blend2[i]);
                    }
                };
                // Blocks until the window closes; the data is filled in by the Load handler above.
                Application.Run(form);
            }
        }

        private static void Evaluate(string file, List<string> values)
        {
            CorrelationFormulaSet set = new CorrelationFormulaSet(new XPathDocument(file).CreateNavigator());
            double[] data = new double[set.Inputs.Count];
            for (int i = 0; i < data.Length; i++)
            {
                // An input named CONSTANT defaults to 1, any other to 0. With inputs CONSTANT, T,
                // P and "T=850" the data is [1, 850, 0].
                data[i] = set.Inputs[i] == "CONSTANT" ? 1.0 : 0.0;
                foreach (string value in values)
                {
                    // Names match ignoring case, and a later pair for the same name wins. A pair
                    // without exactly one '=' is skipped. Values use the invariant culture, so
                    // "1.5" parses regardless of locale, and a non-number throws.
                    string[] pair = value.Split('=');
                    if (pair.Length == 2 && string.Equals(pair[0], set.Inputs[i], StringComparison.OrdinalIgnoreCase))
                    {
                        data[i] = double.Parse(pair[1], CultureInfo.InvariantCulture);
                    }
                }
            }
            set.SetData(data);
            double[] outputs = set.NormalisedValues();
            for (int i = 0; i < outputs.Length; i++)
            {
                Console.WriteLine("{0} = {1:G6}", set.Outputs[i], outputs[i]);
            }
            ConsoleLog log = new ConsoleLog();
            for (int i = 0; i < outputs.Length; i++)
            {
                // An output without a correlation gets no explanation.
                if (set.Correlation(i) != null)
                {
                    set.Correlation(i).ExplainValue(log);
                }
            }
        }
    }
}
