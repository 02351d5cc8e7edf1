/*
 * Records one series of check calls in a RegressionCheckCache, replays it into one RegressionCheck
 * while making the same calls directly on another, and requires the two reports to be equal. A
 * report joins the check's private XML stream, read through reflection, with its HTML, so both
 * outputs are compared.
 */
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace BelneLia.Ethylene.Furnace.Tests
{
    public class CheckCacheTests
    {
        /// <summary>
        /// A block nested in a section, levels from None to Severe, and items with and without
        /// arguments, so a replay must keep the nesting, the order and every argument.
        /// </summary>
        private static void Calls(IRegressionCheck check)
        {
            check.SectionStart("Inputs");
            check.BlockStart("Flowrate");
            check.Item(RegressionCheckCategory.Simulation, RegressionCheckLevel.Warning, "Flowrate is low");
            check.Item(RegressionCheckCategory.Simulation, RegressionCheckLevel.Error, "SimulationInputRange", "Flowrate", "50", "20", "30");
            check.Item(RegressionCheckCategory.Correlation, RegressionCheckLevel.None, "Left out");
            check.BlockEnd();
            check.Item(RegressionCheckCategory.None, RegressionCheckLevel.Severe, "BadSpyroRuns", "1", "2", "3");
            check.SectionEnd();
        }

        /// <summary>
        /// The check's XML, which does not need the stylesheet, then its HTML when there is one.
        /// </summary>
        private static string Report(RegressionCheck check)
        {
            using (Stream html = check.Html(null))
            {
                // The name must match RegressionCheck's private stream field; otherwise GetField
                // gives null and GetValue throws NullReferenceException.
                MemoryStream xml = (MemoryStream)typeof(RegressionCheck).GetField("_stream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(check);
                return Encoding.UTF8.GetString(xml.ToArray()) + (html == null ? null : new StreamReader(html).ReadToEnd());
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void ReplayedCallsGiveTheReportOfTheCallsMadeDirectly(int replays)
        {
            RegressionCheckCache cache = new RegressionCheckCache(null);
            Calls(cache);
            using (RegressionCheck direct = new RegressionCheck("Check", null))
            using (RegressionCheck replayed = new RegressionCheck("Check", null))
            {
                // With two rounds one cache is replayed twice, so a replay must leave the cache
                // able to give the same calls again.
                for (int i = 0; i < replays; i++)
                {
                    Calls(direct);
                    cache.Replay(replayed);
                }

                Assert.Equal(Report(direct), Report(replayed));
            }
        }
    }
}
