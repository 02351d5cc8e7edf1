/*
 * Drives the furnace jobs as a caller would: the file dialog's OK rule, a regression run written
 * to disk, the check report on simulation files, and the order of components in the distribution
 * control. Simulations supplies the folders and the run files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// Each job as the example, the host program's part, starts it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Controls.Find with true searches all nested controls. A name that is not found gives an
        /// empty array, so [0] throws IndexOutOfRangeException.
        /// </summary>
        private static T Find<T>(Control control, string name) where T : Control
        {
            return (T)control.Controls.Find(name, true)[0];
        }

        [Fact]
        public void ProcessFilesAllowsOkOnlyWithFilesAndAnExistingFolder()
        {
            string folder = Simulations.Folder();
            using (ProcessFiles dialog = new ProcessFiles())
            {
                Find<TextBox>(dialog, "tbOutput").Text = folder;
                // With an existing folder but no files, OK stays disabled.
                Assert.False(Find<Button>(dialog, "bOk").Enabled);
                dialog.SetFiles(new List<string> { "a.xml", "b.xml" });
                Assert.True(Find<Button>(dialog, "bOk").Enabled);
                Assert.Equal(new[] { "a.xml", "b.xml" }, dialog.GetFiles());
                Assert.Equal(folder, dialog.Destination);
                // A subfolder named missing, which the test never creates, turns OK off again even
                // with files set.
                Find<TextBox>(dialog, "tbOutput").Text = Path.Combine(folder, "missing");
                Assert.False(Find<Button>(dialog, "bOk").Enabled);
            }
        }

        [Fact]
        public void RegressionProcessingWritesTheFileWithItsStatistics()
        {
            string folder = Simulations.Folder();
            string input = Simulations.Write(folder, null, Simulations.Grid());
            string output = Path.Combine(folder, "regression.xml");

            // Show is called without an owner window, for one input and one output file. It must
            // return false, and the written file must hold five correlations with a
            // normalisedCorrelation attribute.
            Assert.False(RegressionProcessing.Show(null, new List<string> { input }, new List<string> { output }, true, new Recorder()));
            XmlDocument regression = new XmlDocument();
            regression.Load(output);
            Assert.Equal(5, regression.SelectNodes("//correlation[@normalisedCorrelation]").Count);
        }

        [Fact]
        public void CheckReportNamesConstantInputsAndFailedRuns()
        {
            Dictionary<string, double> inputs = Simulations.Inputs(30.0, 0.5, 600.0, 20.0, 30.0);
            List<string> runs = Simulations.Grid();
            // The Bad run lists one OK result and two Failed ones, which the report must count as
            // 2 of 3.
            runs.Add(Simulations.Run("Bad", "OK,Failed,Failed", inputs, inputs, inputs, inputs));
            // A result of weight 0 is left out of the check.
            runs.Add(Simulations.Run("Unused", "Failed", inputs, inputs, inputs, inputs).Replace("weight=\"1\"", "weight=\"0\""));
            string file = Simulations.Write(Simulations.Folder(), null, runs);
            // Every operatingParameters element gets the same PressureOut, which the report must
            // name as constant.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<operatingParameters ", "<operatingParameters PressureOut=\"1.7\" "));
            string html;
            using (RegressionCheck check = new RegressionCheck("Check", null))
            {
                RegressionProcessing.CheckSimulations(check, new List<string> { file });
                html = new StreamReader(check.Html(null)).ReadToEnd();
            }

            Assert.Contains("Input PressureOut is the same in every simulation", html);
            Assert.Contains("2 of 3 runs failed", html);
            Assert.DoesNotContain("Unused", html);
        }

        [Fact]
        public void ComponentsAreListedWidestRangeFirst()
        {
            ComponentDistributions data = new ComponentDistributions();
            foreach (string component in new[] { "C2H6", "C3H8", "NC4H10" })
            {
                data.Add(component, new ComponentDistribution());
            }
            // Ranges over the three feeds are C2H6 10 to 30 (20), NC4H10 25 to 40 (15) and C3H8 45
            // to 55 (10), which sets the expected order.
            double[][] feeds = { new[] { 10.0, 50.0, 40.0 }, new[] { 30.0, 45.0, 25.0 }, new[] { 20.0, 55.0, 25.0 } };
            for (int feed = 0; feed < feeds.Length; feed++)
            {
                data["C2H6"].Add("F" + feed, feeds[feed][0]);
                data["C3H8"].Add("F" + feed, feeds[feed][1]);
                data["NC4H10"].Add("F" + feed, feeds[feed][2]);
            }
            using (ComponentDistributionControl control = new ComponentDistributionControl())
            {
                // Under Mono a ListView sorts only once its window exists, as it does on a screen.
                control.CreateControl();
                control.SetDistributions(data);
                Assert.Equal(new[] { "C2H6", "NC4H10", "C3H8" },
                    Find<ListView>(control, "lvComponents").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray());
            }
        }
    }
}
