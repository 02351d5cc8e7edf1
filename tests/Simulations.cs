/*
 * Builds simulation results XML from known formulas and runs it through the library's regression
 * steps for the tests. Grid builds run fragments with Run and Pick, Write wraps them in a
 * simulationResults root and writes results.xml into a folder made by Folder, and Regress reads
 * that file back, computes statistics, regresses into an XmlDocument and adds normalisation
 * statistics. Data turns named inputs into the input vector a CorrelationFormulaSet expects.
 * Recorder takes the host's place, keeping each output's comment and term count and cancelling
 * after a set number of outputs. Tests in the assembly run one at a time, and settings added by
 * Setting stay in RegressionBuilder.AppSettings for every later test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene;
using BelneLia.Ethylene.Furnace;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// Writes simulation results files and runs them through the library as
    /// RegressionProcessing.DoWork does.
    /// </summary>
    internal static class Simulations
    {
        /// <summary>
        /// Each call makes a new folder under the temp path named by a fresh GUID, so every
        /// results.xml that Write produces stands apart; the folders are left in place.
        /// </summary>
        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "furnace-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Formats each pair as an attribute with round-trip formatting in the invariant culture,
        /// so the values read back match the ones written; for example, {"Flowrate", 20} gives
        /// Flowrate="20".
        /// </summary>
        private static string Attributes(IDictionary<string, double> values)
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, double> value in values)
            {
                text.AppendFormat(CultureInfo.InvariantCulture, " {0}=\"{1:R}\"", value.Key, value.Value);
            }
            return text.ToString();
        }

        /// <summary>
        /// One simulationResult holding a spyroRun for each of the comma-separated results.
        /// </summary>
        public static string Run(string feedstock, string results, IDictionary<string, double> operating, IDictionary<string, double> feed,
            IDictionary<string, double> performance, IDictionary<string, double> product)
        {
            StringBuilder text = new StringBuilder();
            // Each comma-separated result gives its own spyroRun carrying the same inputs and
            // outputs, so "OK" gives one spyroRun.
            foreach (string result in results.Split(','))
            {
                text.AppendFormat(CultureInfo.InvariantCulture,
                    "<spyroRun result=\"{0}\" resultDescription=\"{0}\"><inputs><operatingParameters{1}/><fullAnalysis{2}/></inputs>" +
                    "<outputs><performanceParameters{3}/><fullAnalysis{4}/></outputs></spyroRun>",
                    result, Attributes(operating), Attributes(feed), Attributes(performance), Attributes(product));
            }
            return "<simulationResult furnaceType=\"SRT\" feedstockType=\"Naphtha\" feedstockName=\"" + feedstock
                + "\" runTime=\"2024-01-31T10:00:00\" runBy=\"test\" runOn=\"here\" weight=\"1\" feedstockProcessed=\"OK\">" + text + "</simulationResult>";
        }

        public static string Write(string folder, string optimization, IEnumerable<string> runs)
        {
            string file = Path.Combine(folder, "results.xml");
            // Overwrites any results.xml already in the folder. When optimization is null the
            // attribute is left out, and the default settings apply.
            File.WriteAllText(file, "<simulationResults furnaceType=\"SRT\" regressionSet=\"Naphtha\""
                + (optimization == null ? "" : " optimization=\"" + optimization + "\"") + ">" + string.Concat(runs) + "</simulationResults>");
            return file;
        }

        /// <summary>
        /// The feed that the furnace outputs below are known functions of.
        /// </summary>
        public static Dictionary<string, double> Inputs(double flowrate, double steamRatio, double temperatureIn, double ethane, double propane)
        {
            // NC4H10 takes whatever is left of 100; for example, ethane 20 and propane 30 leave
            // 50.
            return new Dictionary<string, double>
            {
                { "Flowrate", flowrate }, { "SteamRatio", steamRatio }, { "TemperatureIn", temperatureIn },
                { "C2H6", ethane }, { "C3H8", propane }, { "NC4H10", 100.0 - ethane - propane },
            };
        }

        public static double CoilDuty(IDictionary<string, double> inputs)
        {
            // At flowrate 20 and steam ratio 0.3 this gives 3 + 40 - 3 = 40.
            return 3.0 + 2.0 * inputs["Flowrate"] - 0.5 * inputs["Flowrate"] * inputs["SteamRatio"];
        }

        public static double Ethylene(IDictionary<string, double> inputs)
        {
            return 10.0 + 0.5 * inputs["C2H6"] + 0.02 * inputs["TemperatureIn"];
        }

        public static double Propadiene(IDictionary<string, double> inputs)
        {
            // Ranges from exp(-5), about 0.0067, at flowrate 20 to exp(-4), about 0.018, at
            // flowrate 40.
            return Math.Exp(-6.0 + 0.05 * inputs["Flowrate"]);
        }

        /// <summary>
        /// 45 runs over a grid of operating conditions and three feeds; the outputs are CoilDuty,
        /// C2H4 and C3H4 (which the shipped logThreshold puts in the log domain), a constant CO2
        /// and a C2H2 below the outputThreshold. A coilDuty function replaces CoilDuty.
        /// </summary>
        public static List<string> Grid(Func<IDictionary<string, double>, double> coilDuty = null)
        {
            List<string> runs = new List<string>();
            // Gives each run its own feedstock name, F0 to F44, across the 5 x 3 x 3 loops.
            int count = 0;
            foreach (double flowrate in new[] { 20.0, 25.0, 30.0, 35.0, 40.0 })
            {
                for (int steam = 0; steam < 3; steam++)
                {
                    for (int temperature = 0; temperature < 3; temperature++)
                    {
                        // mix shifts the feed from run to run. At flowrate 20 with steam and
                        // temperature at index 0, mix is 4, so C2H6 = 20 + 5*(4 % 3) = 25 and C3H8
                        // = 30 + 4*((4/3) % 2) = 34.
                        int mix = (int)(flowrate / 5) + 2 * steam + temperature;
                        Dictionary<string, double> inputs = Inputs(flowrate, 0.3 + 0.2 * steam, 570.0 + 30.0 * temperature, 20.0 + 5.0 * (mix % 3), 30.0 + 4.0 * ((mix / 3) % 2));
                        runs.Add(Run("F" + (count++).ToString(CultureInfo.InvariantCulture), "OK",
                            Pick(inputs, "Flowrate", "SteamRatio", "TemperatureIn"), Pick(inputs, "C2H6", "C3H8", "NC4H10"),
                            new Dictionary<string, double> { { "CoilDuty", (coilDuty ?? CoilDuty)(inputs) } },
                            new Dictionary<string, double> { { "C2H4", Ethylene(inputs) }, { "C3H4", Propadiene(inputs) }, { "CO2", 0.5 }, { "C2H2", 0.00001 * flowrate } }));
                    }
                }
            }
            return runs;
        }

        public static Dictionary<string, double> Pick(IDictionary<string, double> values, params string[] names)
        {
            Dictionary<string, double> picked = new Dictionary<string, double>();
            foreach (string name in names)
            {
                // A name missing from values throws from the indexer, and a repeated name throws
                // from Add.
                picked.Add(name, values[name]);
            }
            return picked;
        }

        /// <summary>
        /// Regresses a results file as RegressionProcessing.DoWork does, and adds the normalisation
        /// statistics to the regression file it gives.
        /// </summary>
        public static XmlDocument Regress(string file, Recorder recorder)
        {
            XPathNavigator results = new XPathDocument(file).CreateNavigator();
            // Reads the selector from the root's optimization attribute; when there is none the
            // builder gets null.
            XPathNavigator optimization = results.SelectSingleNode("/simulationResults/@optimization");
            RegressionBuilder builder = new RegressionBuilder(recorder, optimization == null ? null : optimization.Value);
            builder.ReadVariables(results);
            builder.ReadSimulationData(results);
            // Statistics fills in each variable's ranges and works on Values by reference.
            FurnaceSupport.Statistics(builder.Variables, builder.Simulations, ref builder.Values);
            foreach (VariableBuildInfo variable in builder.Variables)
            {
                // An offset variable whose Min equals its Max does not vary across the runs, so it
                // is turned into a constant before regressing.
                if (variable.Min == variable.Max && variable.Type == VariableType.Offset)
                {
                    variable.Type = VariableType.Constant;
                }
            }
            // Statistics are computed again only when EliminateCrossCorrelations returns true.
            if (builder.EliminateCrossCorrelations())
            {
                FurnaceSupport.Statistics(builder.Variables, builder.Simulations, ref builder.Values);
            }
            StringBuilder text = new StringBuilder();
            // The writer is disposed before LoadXml, which flushes all the XML into text first.
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("regression");
                writer.WriteAttributeString("furnaceType", builder.FurnaceType);
                // The recorder is given to the builder's constructor and also fills both host
                // parameters here.
                builder.Regress(recorder, recorder, true, writer);
                writer.WriteEndElement();
            }
            XmlDocument regression = new XmlDocument();
            regression.LoadXml(text.ToString());
            // Reads the results file again with a new navigator and adds the normalisation
            // statistics into the loaded document, so the caller receives them.
            RegressionBuilder.GenerateNormalisationStatistics(new XPathDocument(file).CreateNavigator(), regression);
            return regression;
        }

        /// <summary>
        /// The set's inputs in its own order: CONSTANT at 1, the named values, the rest 0.
        /// </summary>
        public static double[] Data(CorrelationFormulaSet set, IDictionary<string, double> values)
        {
            // For example, inputs CONSTANT, Flowrate and an unnamed X with Flowrate 27 in values
            // give [1, 27, 0].
            double[] data = new double[set.Inputs.Count];
            for (int i = 0; i < data.Length; i++)
            {
                double value;
                data[i] = set.Inputs[i] == "CONSTANT" ? 1.0 : values.TryGetValue(set.Inputs[i], out value) ? value : 0.0;
            }
            return data;
        }

        /// <summary>
        /// Adds a setting for one selector, as a results file's optimization attribute picks it.
        /// </summary>
        public static void Setting(string key, string selector, string value)
        {
            // The setting is added only when its key is absent, so the first value added under a
            // key stays for the rest of the test run.
            if (RegressionBuilder.AppSettings[key + "/" + selector] == null)
            {
                RegressionBuilder.AppSettings.Add(key + "/" + selector, value);
            }
        }
    }

    /// <summary>
    /// The host's side of a regression: a log, the progress and a cancel after a number of outputs.
    /// </summary>
    internal class Recorder : IMessage, IProgress, ICancelled
    {
        /// <summary>
        /// Both dictionaries are keyed by output name, and a later report for the same output
        /// replaces the earlier one.
        /// </summary>
        public readonly Dictionary<string, string> Comments = new Dictionary<string, string>();
        public readonly Dictionary<string, int> Terms = new Dictionary<string, int>();
        public readonly StringBuilder Messages = new StringBuilder();
        public int CancelAfter = int.MaxValue;

        public void Log(MessageType messageType, string message)
        {
            // Each message becomes one line, its type followed by the text, which tests search
            // with Contains.
            Messages.AppendLine(messageType + ": " + message);
        }

        public void Progress(string text, int position, int limit)
        {
        }

        public void Regressed(string parameter, int terms, double correlation, double error, double quality, string comment)
        {
            Comments[parameter] = comment;
            Terms[parameter] = terms;
        }

        public void Regressing(string parameter)
        {
        }

        public bool HasCancelled()
        {
            // Comments gains one entry for each distinct output reported; the default CancelAfter
            // of int.MaxValue never cancels in practice.
            return Comments.Count >= CancelAfter;
        }
    }
}
