/*
 * Writes small regression documents in memory from a compact text form of correlations and loads
 * them into a CorrelationFormulaSet. It then feeds the set data made from fixed values and checks
 * the evaluated and normalised outputs and the explanation log. It also checks that bad data and
 * unknown factor names are refused, and how correlations merge into a CustomCorrelationFormula.
 * Set writes the XML, Evaluated adds the data, and Combined replaces CH4's correlation with the
 * sum of C4H6 and C4H8.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    /// <summary>
    /// A regression file read back and evaluated, as the host program's evaluation does.
    /// </summary>
    public class EvaluationTests
    {
        /// <summary>
        /// At these inputs HCRatio's equation gives 25 / 10 + 600 / 100 = 8.5 and Lump1 is 20 + 30.
        /// </summary>
        private static readonly Dictionary<string, double> Values = new Dictionary<string, double>
        {
            { "Flowrate", 25.0 }, { "TemperatureIn", 600.0 }, { "C2H6", 20.0 }, { "C3H8", 30.0 },
        };

        /// <summary>
        /// Each correlation is its attributes, then its terms as "coefficient factor factor", a
        /// factor written modifier:name when it has a modifier. The first five are evaluated, the
        /// last two combined.
        /// </summary>
        private static readonly string[] Correlations =
        {
            "name='CoilDuty' correlation='0.999'|3 CONSTANT CONSTANT|50 CONSTANT inv:Flowrate|1 HCRatio CONSTANT",
            "name='C2H4' correlation='0.999'|0.5 Lump1 CONSTANT",
            "name='C3H6' correlation='0.9'|15 CONSTANT CONSTANT",
            "name='CH4' correlation='0.999'|0.0001 sqr:TemperatureIn CONSTANT",
            "name='C3H4' correlation='0.999' domain='log'|-6 CONSTANT CONSTANT|0.1 Flowrate CONSTANT",
            "name='C4H6' simulationDataMinimum='1' simulationDataMaximum='4'|2 CONSTANT Flowrate|1 TemperatureIn CONSTANT|1 CONSTANT CONSTANT",
            "name='C4H8' simulationDataMinimum='2' simulationDataMaximum='3'|3 Flowrate CONSTANT|1 CONSTANT value:TemperatureIn|0.5 CONSTANT inv:Flowrate",
        };

        private static CorrelationFormulaSet Set(params string[] correlations)
        {
            // Values gives neither Lump1 nor HCRatio, so both must be derived from the inputs
            // declared here: Lump1 from its two lumps and HCRatio from its equation.
            StringBuilder text = new StringBuilder("<regression><inputs><input name='Flowrate' minimum='20' maximum='40'/>"
                + "<input name='TemperatureIn' minimum='550' maximum='650'/><input name='Lump1' minimum='30' maximum='60'>"
                + "<lump name='C2H6' minimum='10' maximum='30'/><lump name='C3H8' minimum='20' maximum='30'/></input>"
                + "<input name='HCRatio' minimum='0' maximum='20' equation='Input_Flowrate / 10 + Inlet_TemperatureIn / 100'/></inputs><correlations>");
            foreach (string correlation in correlations)
            {
                // Attributes are pasted into the tag as written and keep their own quotes. A term
                // such as 3 CONSTANT CONSTANT gives coefficient 3 and two CONSTANT factors.
                string[] parts = correlation.Split('|');
                text.Append("<correlation " + parts[0] + ">");
                foreach (string term in parts.Skip(1))
                {
                    string[] items = term.Split(' ');
                    text.Append("<term coefficient='" + items[0] + "'>");
                    foreach (string factor in items.Skip(1))
                    {
                        string[] names = factor.Split(':');
                        text.Append(names.Length == 1 ? "<factor name='" + factor + "'/>" : "<factor modifier='" + names[0] + "' name='" + names[1] + "'/>");
                    }
                    text.Append("</term>");
                }
                text.Append("</correlation>");
            }
            text.Append("</correlations></regression>");
            return new CorrelationFormulaSet(new XPathDocument(new StringReader(text.ToString())).CreateNavigator());
        }

        private static CorrelationFormulaSet Evaluated()
        {
            CorrelationFormulaSet set = Set(Correlations);
            set.SetData(Simulations.Data(set, Values));
            return set;
        }

        [Fact]
        public void RegressionFileGivesTheNormalisedOutputsAndExplainsThem()
        {
            CorrelationFormulaSet set = Set(Correlations.Take(5).ToArray());
            set.SetData(Simulations.Data(set, Values));
            double[] outputs = set.NormalisedValues();
            Recorder log = new Recorder();

            // CoilDuty is 3 + 50 / 25 + 8.5 = 13.5 and is left as it is, while the other four
            // outputs are scaled to total 100. Skip(1) relies on CoilDuty being output 0, the
            // first correlation in the file.
            Assert.Equal(13.5, outputs[set.GetOutputNameIndex("CoilDuty")], 9);
            Assert.Equal(100.0, outputs.Skip(1).Sum(), 9);
            Assert.Equal(13.5, set.Correlation("CoilDuty").ExplainValue(log), 9);
            Assert.Contains("Sum = 13.5", log.Messages.ToString());
        }

        /// <summary>
        /// Each case covers one kind of term: CoilDuty the inv modifier and the HCRatio equation,
        /// C2H4 the lump at 0.5 × 50, CH4 sqr at 0.0001 × 600² = 36, and C3H4 the log domain,
        /// exp(−6 + 0.1 × 25) = exp(−3.5).
        /// </summary>
        [Theory]
        [InlineData("CoilDuty", 13.5)]
        [InlineData("C2H4", 25.0)]
        [InlineData("CH4", 36.0)]
        [InlineData("C3H4", 0.0301973834223185)]
        public void EachTermKindIsEvaluatedFromTheLatestData(string output, double expected)
        {
            CorrelationFormulaSet set = Set(Correlations);
            // The first evaluation runs on data made from Flowrate and C2H6 alone. After new data
            // the same output must match the full values, so nothing from the first evaluation may
            // carry over.
            set.SetData(Simulations.Data(set, Simulations.Pick(Values, "Flowrate", "C2H6")));
            set.OutputData(set.GetOutputNameIndex(output));
            set.SetData(Simulations.Data(set, Values));

            Assert.Equal(expected, set.OutputData(set.GetOutputNameIndex(output)), 12);
            Assert.Equal(expected, set.Correlation(output).ExplainValue(new Recorder()), 12);
        }

        [Fact]
        public void NormalisableCompositionsAbsorbTheGapAndAWellFittedKeyComponentKeepsItsValue()
        {
            CorrelationFormulaSet set = Set(Correlations.Take(5).ToArray());
            set.SetData(Simulations.Data(set, Values));
            double sum, error;
            // In numbers, absorbing is 15 + 36 + 0.0302 = 51.0302 and the sum is 25 + 51.0302 =
            // 76.0302. Each absorbing output is scaled by 75 / 51.0302 ≈ 1.4697, so 25 plus the
            // three scaled outputs make 100.
            double[] outputs = set.NormalisedValues(out sum, out error);
            // C3H6 is a key component too, but fitted below 0.995, so it absorbs with CH4 and C3H4.
            double absorbing = 15.0 + 36.0 + Math.Exp(-3.5);

            Assert.Equal(25.0 + absorbing, sum, 9);
            Assert.Equal(absorbing, error, 9);
            Assert.Equal(new[] { 13.5, 25.0 }, outputs.Take(2));
            Assert.Equal(75.0 / absorbing, outputs[2] / 15.0, 9);
            Assert.Equal(75.0 / absorbing, outputs[3] / 36.0, 9);
            Assert.Equal(75.0 / absorbing, outputs[4] / Math.Exp(-3.5), 9);
        }

        [Fact]
        public void DataOfTheWrongLengthIsRefused()
        {
            CorrelationFormulaSet set = Set(Correlations);

            // One value too few and one too many are both refused, through the array overload and
            // the list overload alike.
            foreach (int length in new[] { set.Inputs.Count - 1, set.Inputs.Count + 1 })
            {
                Assert.Throws<ArgumentException>(() => set.SetData(new double[length]));
                Assert.Throws<ArgumentException>(() => set.SetData(new List<double>(new double[length])));
            }
        }

        [Fact]
        public void FactorNameThatIsNotFoundIsRefused()
        {
            XmlException exception = Assert.Throws<XmlException>(() => Set("name='CH4'|1 CONSTANT Missing"));

            Assert.Contains("Missing", exception.Message);
        }

        private static CustomCorrelationFormula Combined(CorrelationFormulaSet set)
        {
            // Built on CH4's index, the combined formula takes the place of CH4's own correlation
            // once SetCorrelation runs, so output CH4 then reads the combination.
            CustomCorrelationFormula combined = new CustomCorrelationFormula(set, set.GetOutputNameIndex("CH4"));
            combined.Combine(set.Correlation("C4H6"));
            combined.Combine(set.Correlation("C4H8"));
            set.SetCorrelation(combined);
            return combined;
        }

        [Fact]
        public void CombinedCorrelationGivesTheSumOfItsComponents()
        {
            CorrelationFormulaSet set = Evaluated();
            Combined(set);

            // At Values, C4H6 gives 2 × 25 + 600 + 1 = 651 and C4H8 gives 3 × 25 + 600 + 0.5 / 25
            // = 675.02, so CH4 must read 1326.02.
            Assert.Equal(set.OutputData(set.GetOutputNameIndex("C4H6")) + set.OutputData(set.GetOutputNameIndex("C4H8")),
                set.OutputData(set.GetOutputNameIndex("CH4")), 9);
        }

        [Fact]
        public void MatchingFactorsInEitherOrderOrWithTheValueModifierShareATerm()
        {
            CustomCorrelationFormula combined = Combined(Evaluated());

            // Terms merge when their factors match in either order and value:X counts as X. The
            // Flowrate terms give 2 + 3 = 5 and the TemperatureIn terms 1 + 1 = 2, the constant 1
            // has no partner and inv:Flowrate keeps 0.5, in order of first appearance.
            Assert.Equal(new[] { 5.0, 2.0, 1.0, 0.5 }, combined.Factor.Select(factor => factor.Coefficient));
        }

        [Fact]
        public void CombinedRangeSpansTheComponents()
        {
            CustomCorrelationFormula combined = Combined(Evaluated());

            // C4H6 spans 1 to 4 and C4H8 spans 2 to 3, so the combined range is 1 to 4.
            Assert.Equal(1.0, combined.Minimum);
            Assert.Equal(4.0, combined.Maximum);
        }

        [Fact]
        public void LogDomainComponentIsRefused()
        {
            CorrelationFormulaSet set = Evaluated();

            // C3H4 is the only correlation in the list with domain='log'.
            Assert.Throws<ArgumentException>(() => Combined(set).Combine(set.Correlation("C3H4")));
        }
    }
}
