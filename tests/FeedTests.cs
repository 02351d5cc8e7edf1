/*
 * Builds small feeds and component distributions from short strings and checks the results against
 * hand-worked values. The lumping cases depend on the shared lumping setting: one saves and
 * restores it, and the other sets it through Simulations.Setting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using BelneLia.Ethylene.Common;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// The feed's hydrogen to carbon ratio, the run statistics, the spread of the feeds'
    /// compositions and the feed components that copy one another.
    /// </summary>
    public class FeedTests
    {
        /// <summary>
        /// The expected values fit hydrogen less two per oxygen atom, over carbon, in moles. C2H6
        /// with C3H8 gives 14 / 5 = 2.8, CH4 with 0.5 CO gives (4 − 1) / 1.5 = 2 and CH4 with 0.5
        /// CO2 gives (4 − 2) / 1.5 = 4/3. CO alone and the empty feed both expect 0.
        /// </summary>
        [Theory]
        [InlineData("CH4=1", 4.0)]
        [InlineData("C2H6=1,C3H8=1", 2.8)]
        [InlineData("CH4=1,CO=0.5", 2.0)]
        [InlineData("CH4=1,CO2=0.5", 4.0 / 3.0)]
        [InlineData("CO=1", 0.0)]
        [InlineData("", 0.0)]
        public void HCRatioIsMolarWithAnAllowanceForTheOxygen(string moles, double expected)
        {
            ComponentList components = new ComponentList();
            // Moles become masses through the molecular weight. One index serves both
            // CompositionNames and Components, so the two lists must share one order.
            List<double> feed = new List<double>(new double[moles == "" ? 0 : components.Components.Count]);
            foreach (string pair in moles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = FurnaceSupport.CompositionNames.IndexOf(pair.Split('=')[0]);
                feed[index] = double.Parse(pair.Split('=')[1], CultureInfo.InvariantCulture) * components.Components[index].MolecularWeight;
            }

            Assert.Equal(expected, FurnaceSupport.CalculateHCRatio(feed), 12);
        }

        [Fact]
        public void StatisticsLeaveOutDisabledAndZeroWeightRuns()
        {
            VariableBuildInfo variable = new VariableBuildInfo("Flowrate", VariableType.Input) { Min = -1000, Max = 1000, Mean = 1000 };
            List<FurnaceSimulationInfo> simulations = new List<FurnaceSimulationInfo>();
            for (int i = 0; i < 5; i++)
            {
                simulations.Add(new FurnaceSimulationInfo("F" + i, "Naphtha", "SRT", "test", "here", DateTime.Now));
            }
            // Min, Max and Mean start at values that no counted run gives. Of the runs, 100 is
            // disabled and −50 has weight 0, which leaves 2, 4 and 9: mean 5, minimum 2 and
            // maximum 9.
            simulations[0].Enabled = false;
            simulations[1].Weight = 0;
            double[,] values = { { 100, -50, 2, 4, 9 } };
            FurnaceSupport.Statistics(new List<VariableBuildInfo> { variable }, simulations, ref values);

            Assert.Equal(new[] { 5.0, 2.0, 9.0 }, new[] { variable.Mean, variable.Min, variable.Max });
        }

        private static ComponentDistributions Distributions(params string[] components)
        {
            ComponentDistributions data = new ComponentDistributions();
            foreach (string component in components)
            {
                // A component name followed by its value in feeds F1, F2 and so on, numbered from
                // 1.
                string[] values = component.Split(' ');
                data.Add(values[0], new ComponentDistribution());
                for (int i = 1; i < values.Length; i++)
                {
                    data[values[0]].Add("F" + i, double.Parse(values[i], CultureInfo.InvariantCulture));
                }
            }
            return data;
        }

        private static string Describe(ComponentDistributions data)
        {
            // Unlumped components show by name and lumps as name=members(minimum-maximum). Ordinal
            // sorting makes the text independent of the order of the distributions.
            return string.Join(" ", data.Values.Select(distribution => distribution.Lumps == null ? distribution.Name
                : distribution.Name + "=" + string.Join("+", distribution.Lumps) + string.Format(CultureInfo.InvariantCulture, "({0}-{1})", distribution.Minimum, distribution.Maximum))
                .OrderBy(text => text, StringComparer.Ordinal));
        }

        [Fact]
        public void WidestGapsAreFilledUntilNoneIsAboveTheLimit()
        {
            List<string> blend1 = new List<string>(), blend2 = new List<string>();
            using (ComponentDistributionControl control = new ComponentDistributionControl())
            {
                control.SetDistributions(Distributions("C2H6 10 20 90", "C3H8 0 50 40"));
                control.FindRecommendedBlends(blend1, blend2);
            }

            // Each recommendation pairs blend1 and blend2 at the same index. The first, F2 and F3,
            // spans the widest gap in the data, C2H6's 20 to 90, and the third names 4, which is
            // none of the feeds F1 to F3.
            Assert.Equal("F2+F3 F1+F3 4+F3", string.Join(" ", blend1.Zip(blend2, (first, second) => first + "+" + second)));
        }

        [Theory]
        [InlineData(null, "10 8 6 4", "Lump1=C2H6+C3H8(3-12) NC4H10")]
        [InlineData(null, "40 30 20 10", "Lump1=IC4H10(10-40) NC4H10")]
        [InlineData("False", "10 8 6 4", "C2H6 C3H8 IC4H10 NC4H10")]
        public void ConstantComponentsAreRemovedAndCorrelatedOnesLumpedAsTheSettingSays(string lumping, string opposite, string expected)
        {
            // The setting is shared state, so its value is saved here and put back in finally. A
            // null case runs with the value as shipped.
            string shipped = RegressionBuilder.AppSettings["lumping"].Value;
            RegressionBuilder.AppSettings["lumping"].Value = lumping ?? shipped;
            try
            {
                // C3H8 is twice C2H6 in every feed, CH4 is 7 in all of them, both IC4H10 series
                // fall as C2H6 rises, and NC4H10 follows none. The expected lump of C2H6 and C3H8
                // spans 1 + 2 = 3 to 4 + 8 = 12, or IC4H10 is the lump alone over 10 to 40. With
                // lumping False only the constant CH4 goes.
                ComponentDistributions data = Distributions("C2H6 1 2 3 4", "C3H8 2 4 6 8", "IC4H10 " + opposite, "NC4H10 5 1 4 2", "CH4 7 7 7 7");
                data.Process();

                Assert.Equal(expected, Describe(data));
            }
            finally
            {
                RegressionBuilder.AppSettings["lumping"].Value = shipped;
            }
        }

        /// <summary>
        /// The regression file's inputs as its lumps (+), ignored inputs (-) and named inputs give them.
        /// </summary>
        [Theory]
        [InlineData(null, "Lump1 +C2H6 +IC4H10 -IC4H10")]
        [InlineData("nolump", "C2H6 -IC4H10")]
        public void FeedComponentThatCopiesAnotherIsLumpedWithItOrDroppedAsTheSettingSays(string selector, string expected)
        {
            Simulations.Setting("lumping", "nolump", "False");
            // Each run gets IC4H10 at half its C2H6, written just after it: C2H6="20" gains
            // IC4H10="10".
            string file = Simulations.Write(Simulations.Folder(), selector, Simulations.Grid().Select(run => Regex.Replace(run, "C2H6=\"([0-9.]*)\"", match => match.Value
                + " IC4H10=\"" + (double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) / 2).ToString(CultureInfo.InvariantCulture) + "\"")));
            List<string> inputs = new List<string>();
            foreach (XmlElement input in Simulations.Regress(file, new Recorder()).SelectNodes("//input[lump or @ignored or @name='C2H6' or @name='IC4H10']"))
            {
                inputs.Add((input.HasAttribute("ignored") ? "-" : "") + input.GetAttribute("name"));
                foreach (XmlElement lump in input.SelectNodes("lump"))
                {
                    inputs.Add("+" + lump.GetAttribute("name"));
                }
            }

            Assert.Equal(expected, string.Join(" ", inputs));
        }
    }
}
