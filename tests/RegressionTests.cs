/*
 * Regression tests that write a simulated results file, regress it through the library and check
 * the regression document that comes back. Each test checks in one or more of three ways: it
 * evaluates the document with CorrelationFormulaSet at inputs off the grid, queries its XML with
 * XPath, or reads the comment and term count that Recorder collected for each output. Several
 * tests add settings to RegressionBuilder.AppSettings through Simulations.Setting under a key
 * ending in an optimization selector, and the same selector is written into the results file they
 * regress.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    public class RegressionTests
    {
        /// <summary>
        /// Writes the grid of runs into a new temp folder, tagged with the optimization selector
        /// when one is given, and regresses it; a null selector writes no optimization attribute.
        /// </summary>
        private static XmlDocument Regress(string optimization, Recorder recorder)
        {
            return Simulations.Regress(Simulations.Write(Simulations.Folder(), optimization, Simulations.Grid()), recorder);
        }

        [Fact]
        public void RegressionFileReproducesTheOutputsAtNewInputs()
        {
            // Flowrate 27, steam ratio 0.6, ethane 22 and propane 33 all lie between grid points,
            // so the fit is checked away from the runs it was built from.
            XmlDocument regression = Regress(null, new Recorder());
            CorrelationFormulaSet set = new CorrelationFormulaSet(regression.CreateNavigator());
            Dictionary<string, double> inputs = Simulations.Inputs(27.0, 0.6, 600.0, 22.0, 33.0);
            // Data lays the inputs out in the set's own order, with CONSTANT at 1, before any
            // output is read.
            set.SetData(Simulations.Data(set, inputs));

            // Expected CoilDuty is 3 + 2*27 - 0.5*27*0.6 = 48.9 and expected C2H4 is 10 + 0.5*22 +
            // 0.02*600 = 33, both checked to three places.
            Assert.Equal(Simulations.CoilDuty(inputs), set.OutputData(set.GetOutputNameIndex("CoilDuty")), 3);
            Assert.Equal(Simulations.Ethylene(inputs), set.OutputData(set.GetOutputNameIndex("C2H4")), 3);
            XmlElement coilDuty = (XmlElement)regression.SelectSingleNode("//correlation[@name='CoilDuty']");
            // Parsed with the invariant culture so the comparison does not depend on the machine's
            // locale.
            Assert.True(double.Parse(coilDuty.GetAttribute("normalisedCorrelation"), System.Globalization.CultureInfo.InvariantCulture) > 0.999);
        }

        [Fact]
        public void SmallCompositionIsFittedInTheLogDomain()
        {
            XmlDocument regression = Regress(null, new Recorder());
            CorrelationFormulaSet set = new CorrelationFormulaSet(regression.CreateNavigator());
            // At flowrate 33, C3H4 is exp(-6 + 1.65) = exp(-4.35), about 0.013, which is small
            // enough to be regressed in the log domain and is checked to six places.
            Dictionary<string, double> inputs = Simulations.Inputs(33.0, 0.4, 590.0, 25.0, 30.0);
            set.SetData(Simulations.Data(set, inputs));

            Assert.Equal("log", ((XmlElement)regression.SelectSingleNode("//correlation[@name='C3H4']")).GetAttribute("domain"));
            Assert.Equal(Simulations.Propadiene(inputs), set.OutputData(set.GetOutputNameIndex("C3H4")), 6);
        }

        [Theory]
        [InlineData("limit", "regressionTermLimit", "2", "CoilDuty", "TermLimit")]
        [InlineData("improve", "regressionImproveLimit", "1", "CoilDuty", "UnableToImprove")]
        [InlineData("fit", "regressionRegressionLimit", "0.9", "CoilDuty", "CorrelationCoefficientFit")]
        [InlineData("rms", "regressionRmsLimit", "100", "C2H4", "RmsFit")]
        [InlineData(null, null, null, "CO2", "NegligibleRange")]
        [InlineData(null, null, null, "C2H2", "NegligibleValue")]
        public void EachStoppingRuleEndsTheSearchWithItsComment(string selector, string key, string value, string output, string resource)
        {
            // The rows with a selector set one tight limit under key/selector. The last two rows
            // need no setting, because CO2 is 0.5 in every run and C2H2 stays below the
            // outputThreshold, so their rules apply as the grid stands.
            if (selector != null)
            {
                Simulations.Setting(key, selector, value);
            }
            Recorder recorder = new Recorder();
            Regress(selector, recorder);

            // The comment that Recorder.Regressed stored for the output must equal the resource
            // string for that stopping rule.
            Assert.Equal(Properties.Resources.ResourceManager.GetString(resource), recorder.Comments[output]);
        }

        [Fact]
        public void TermBelowTheContributionLimitIsRejected()
        {
            // A contribution limit of 2 for the reject selector leaves CoilDuty with one term, and
            // a message about a CoilDuty term must be logged.
            Simulations.Setting("rejectTermContribution", "reject", "2");
            Recorder recorder = new Recorder();
            Regress("reject", recorder);

            Assert.Equal(1, recorder.Terms["CoilDuty"]);
            Assert.Contains("CoilDuty: term", recorder.Messages.ToString());
        }

        [Fact]
        public void TermWhoseFitIsNaNIsPassedOver()
        {
            // Under the nan selector the composition inputs get both the value and the inv
            // modifiers, and the extra run Z sets C2H6 to 0.
            Simulations.Setting("modifiers.composition", "nan", "value,inv");
            List<string> runs = Simulations.Grid();
            Dictionary<string, double> inputs = Simulations.Inputs(30.0, 0.5, 600.0, 0.0, 40.0);
            runs.Add(Simulations.Run("Z", "OK", Simulations.Pick(inputs, "Flowrate", "SteamRatio", "TemperatureIn"), Simulations.Pick(inputs, "C2H6", "C3H8", "NC4H10"),
                new Dictionary<string, double> { { "CoilDuty", Simulations.CoilDuty(inputs) } },
                new Dictionary<string, double> { { "C2H4", Simulations.Ethylene(inputs) }, { "C3H4", Simulations.Propadiene(inputs) }, { "CO2", 0.5 }, { "C2H2", 0.0003 } }));
            // Calls Simulations.Regress directly, because the Regress helper always writes the
            // plain grid and this test needs run Z added.
            XmlDocument regression = Simulations.Regress(Simulations.Write(Simulations.Folder(), "nan", runs), new Recorder());

            // No inv factor of C2H6 may appear, yet C2H4 must still be reproduced to three places.
            Assert.Null(regression.SelectSingleNode("//factor[@modifier='inv' and @name='C2H6']"));
            CorrelationFormulaSet set = new CorrelationFormulaSet(regression.CreateNavigator());
            set.SetData(Simulations.Data(set, inputs));
            Assert.Equal(Simulations.Ethylene(inputs), set.OutputData(set.GetOutputNameIndex("C2H4")), 3);
        }

        [Fact]
        public void ChosenTermExcludesItsRootsInTheReverseOrderToo()
        {
            // Flowrate.SteamRatio is taken before SteamRatio.inv(Flowrate), which pairs the same
            // roots the other way round.
            KeyValueConfigurationElement exclude = RegressionBuilder.AppSettings["exclude.value"];
            // exclude.value is changed in place and put back in finally, because AppSettings is
            // seen by every test that runs after this one.
            string shipped = exclude.Value;
            exclude.Value = "value,inv";
            try
            {
                // Adds 40 * SteamRatio / Flowrate to CoilDuty in every run, so a term pairing the
                // same two roots is worth taking.
                XmlDocument regression = Simulations.Regress(Simulations.Write(Simulations.Folder(), null,
                    Simulations.Grid(inputs => Simulations.CoilDuty(inputs) + 40.0 * inputs["SteamRatio"] / inputs["Flowrate"])), new Recorder());

                // A term built from plain Flowrate and SteamRatio must exist, and no term may pair
                // inv(Flowrate) with SteamRatio.
                Assert.NotNull(regression.SelectSingleNode("//correlation[@name='CoilDuty']/term[factor[@name='Flowrate' and not(@modifier)] and factor[@name='SteamRatio']]"));
                Assert.Null(regression.SelectSingleNode("//correlation[@name='CoilDuty']/term[factor[@name='Flowrate' and @modifier='inv'] and factor[@name='SteamRatio']]"));
            }
            finally
            {
                exclude.Value = shipped;
            }
        }

        [Fact]
        public void CancelLeavesAWellFormedFileWithTheOutputsDone()
        {
            // HasCancelled turns true once one output has been reported, so only one correlation
            // may be written and the document must still load.
            Recorder recorder = new Recorder { CancelAfter = 1 };
            XmlDocument regression = Regress(null, recorder);

            Assert.Equal(1, regression.SelectNodes("//correlations/correlation").Count);
        }

        [Fact]
        public void FunctionInputIsEvaluatedFromTheVariablesItNamesUpToTheLast()
        {
            // C2H2, 0.00001 * Flowrate, is the last variable read.
            string file = Simulations.Write(Simulations.Folder(), null, Simulations.Grid());
            // Inserts a functions element straight after the root's opening tag. On the grid,
            // Output_C2H2 * 100000 equals Flowrate in every run.
            File.WriteAllText(file, File.ReadAllText(file).Replace("regressionSet=\"Naphtha\">",
                "regressionSet=\"Naphtha\"><functions><function name=\"HCRatio\" equation=\"Output_C2H2 * 100000\"/></functions>"));
            XPathNavigator results = new XPathDocument(file).CreateNavigator();
            // Nothing is regressed here, so no recorder or selector is given; only reading the
            // variables and the simulation data is exercised.
            RegressionBuilder builder = new RegressionBuilder(null, null);
            builder.ReadVariables(results);
            builder.ReadSimulationData(results);

            int ratio = builder.Variables.FindIndex(variable => variable.Title == "HCRatio");
            int flowrate = builder.Variables.FindIndex(variable => variable.Title == "Flowrate");
            for (int j = 0; j < builder.Simulations.Count; j++)
            {
                // Checks each simulation's computed HCRatio against its Flowrate to six places.
                Assert.Equal(builder.Values[flowrate, j], builder.Values[ratio, j], 6);
            }
        }
    }
}
