/*
 * Reads the regression settings for one selector from RegressionBuilder's configuration into
 * read-only fields. Numbers are parsed with the invariant culture, so a value such as 0.5 reads
 * the same on every locale. Any value that does not parse makes the constructor throw, which stops
 * construction. GetFittingSolver turns the solver setting into a configured solver object.
 * ClearSequenceData and AddSequenceItem let callers rebuild the regression sequence after
 * construction, because only the list reference is read-only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// General settings inferred from the configuration
    /// </summary>
    class RegressionData
    {
        internal readonly List<string> DoNotCombine;

        internal readonly int TermLimit;
        internal readonly int PriorityTermLimit;

        internal readonly int TermFullStep;
        internal readonly double ImproveLimit;
        internal readonly double RegressionLimit;
        internal readonly double RmsLimit;

        internal readonly int FullSearchSwitch;
        internal readonly int PriorityFullSearchSwitch;
        internal readonly bool Exclude;
        internal readonly string CompositionForms;
        internal readonly bool RegressionOmitDerivedInputs;

        internal readonly List<string> FixedOutputs;
        internal readonly List<string> OnlyRegress;

        internal readonly string OffsetName;

        internal readonly bool UseLumping;
        internal readonly double CrossCorrelationLimit;
        internal readonly double CrossTermRangeLimit;
        internal readonly double OutputThreshold;
        internal readonly double SuppressNegativeCompositions;

        internal readonly List<List<string>> RegressionSequence;
        internal readonly List<string> RegressionSequenceReuse;

        internal readonly double LogThreshold;

        internal readonly double SequenceGenerationThreshold;
        internal readonly int SequenceGenerationLimit;
        internal readonly bool SequenceGenerationMustImprove;

        internal readonly double RejectTermContribution;

        internal readonly string FittingSolverAlgorithm;
        internal readonly int MultiThread;

        public RegressionData(string selector)
        {
            DoNotCombine = RegressionBuilder.ConfigList("doNotCombine", selector);

            TermLimit = int.Parse(RegressionBuilder.Config("regressionTermLimit", selector), CultureInfo.InvariantCulture);
            ImproveLimit = double.Parse(RegressionBuilder.Config("regressionImproveLimit", selector), CultureInfo.InvariantCulture);
            // The priority limit is the base limit plus a boost: a limit of 10 with a boost of 5
            // gives 15.
            PriorityTermLimit = TermLimit + int.Parse(RegressionBuilder.Config("priorityTermLimitBoost", selector), CultureInfo.InvariantCulture);
            TermFullStep = int.Parse(RegressionBuilder.Config("termFullStep", selector), CultureInfo.InvariantCulture);
            RegressionLimit = double.Parse(RegressionBuilder.Config("regressionRegressionLimit", selector), CultureInfo.InvariantCulture);
            RmsLimit = double.Parse(RegressionBuilder.Config("regressionRmsLimit", selector), CultureInfo.InvariantCulture);

            FullSearchSwitch = int.Parse(RegressionBuilder.Config("termSearch", selector), CultureInfo.InvariantCulture);
            // Priority searches use twice the full-search switch, so a value of 3 becomes 6.
            PriorityFullSearchSwitch = 2 * FullSearchSwitch;
            Exclude = bool.Parse(RegressionBuilder.Config("exclude", selector));
            CompositionForms = RegressionBuilder.Config("modifiers.composition", selector);
            RegressionOmitDerivedInputs = bool.Parse(RegressionBuilder.Config("regressionOmitDerivedInputs", selector));

            FixedOutputs = RegressionBuilder.ConfigList("fixedOutputs", selector);
            OnlyRegress = RegressionBuilder.ConfigList("debug.onlyRegress", selector);

            // Read without the selector, so the offset name does not vary with the selector.
            OffsetName = RegressionBuilder.Config("offsetName");

            UseLumping = bool.Parse(RegressionBuilder.Config("lumping", selector));
            CrossCorrelationLimit = double.Parse(RegressionBuilder.Config("crossCorrelationLimit", selector), CultureInfo.InvariantCulture);
            CrossTermRangeLimit = double.Parse(RegressionBuilder.Config("crossTermRangeLimit", selector), CultureInfo.InvariantCulture);
            OutputThreshold = double.Parse(RegressionBuilder.Config("outputThreshold", selector), CultureInfo.InvariantCulture);
            SuppressNegativeCompositions = double.Parse(RegressionBuilder.Config("suppressNegativeCompositions", selector), CultureInfo.InvariantCulture);
            RejectTermContribution = double.Parse(RegressionBuilder.Config("rejectTermContribution", selector), CultureInfo.InvariantCulture);

            RegressionSequence = new List<List<string>>();
            // Reads sequence.1, sequence.2 and so on until the first missing or empty value, so a
            // gap ends the scan and any later numbers are ignored. Each value is split on '|' into
            // stages and each stage on ',' into names, and the stages of all keys go into one flat
            // list. For example, "a,b|c" under sequence.1 and "d" under sequence.2 give
            // [[a,b],[c],[d]].
            for (int pos = 1; ; pos++)
            {
                string sequence = RegressionBuilder.Config("sequence." + pos.ToString(CultureInfo.InvariantCulture), selector);
                if (string.IsNullOrEmpty(sequence))
                {
                    break;
                }
                foreach (string stage in sequence.Split(new char[] { '|' }))
                {
                    RegressionSequence.Add(new List<string>(stage.Split(new char[] { ',' })));
                }
            }

            RegressionSequenceReuse = RegressionBuilder.ConfigList("sequenceReuse", selector);

            SequenceGenerationThreshold = double.Parse(RegressionBuilder.Config("sequenceGenerationThreshold", selector), CultureInfo.InvariantCulture);
            SequenceGenerationLimit = int.Parse(RegressionBuilder.Config("sequenceGenerationLimit", selector), CultureInfo.InvariantCulture);
            SequenceGenerationMustImprove = bool.Parse(RegressionBuilder.Config("sequenceGenerationMustImprove", selector));
            LogThreshold = double.Parse(RegressionBuilder.Config("logThreshold", selector), CultureInfo.InvariantCulture);

            FittingSolverAlgorithm = RegressionBuilder.Config("fittingSolverAlgorithm", selector);
            MultiThread = int.Parse(RegressionBuilder.Config("multiThread", selector), CultureInfo.InvariantCulture);
        }

        public BelneLia.ProcessTools.Maths.SolverNNbyN GetFittingSolver()
        {
            string algorithm = FittingSolverAlgorithm;
            // The value returned by Comma picks the algorithm, matched case-insensitively, and
            // whatever Comma leaves in algorithm is read as that solver's parameter.
            switch (StringFunctions.Comma(ref algorithm).ToLowerInvariant())
            {
                case "gje":
                    return new BelneLia.ProcessTools.Maths.GaussJordan1();
                // ludec always sets RefineCount to 2 and ignores any text left in algorithm.
                case "ludec":
                    BelneLia.ProcessTools.Maths.LowerUpperDecomposition lud2 =
                        new BelneLia.ProcessTools.Maths.LowerUpperDecomposition();
                    lud2.RefineCount = 2;
                    return lud2;
                case "lud":
                    BelneLia.ProcessTools.Maths.LowerUpperDecomposition lud =
                        new BelneLia.ProcessTools.Maths.LowerUpperDecomposition();
                    // An empty remainder means a RefineCount of 0; anything else must be an
                    // integer, or int.Parse throws.
                    if (string.IsNullOrEmpty(algorithm))
                    {
                        lud.RefineCount = 0;
                    }
                    else
                    {
                        lud.RefineCount = int.Parse(algorithm, CultureInfo.InvariantCulture);
                    }
                    return lud;
                // Any unrecognised name falls back to singular value decomposition. Its tolerance
                // is 1e-7 unless the remainder supplies one, which must parse as a double.
                default:
                    BelneLia.ProcessTools.Maths.SingularValueDecomposition svd =
                        new BelneLia.ProcessTools.Maths.SingularValueDecomposition();
                    if (string.IsNullOrEmpty(algorithm))
                    {
                        svd.Tolerance = 0.0000001;
                    }
                    else
                    {
                        svd.Tolerance = double.Parse(algorithm, CultureInfo.InvariantCulture);
                    }
                    return svd;
            }
        }

        public void ClearSequenceData()
        {
            // Empties the list in place, so callers can clear it and then refill it with
            // AddSequenceItem.
            RegressionSequence.Clear();
        }

        /// <summary>
        /// Grows the outer list with empty stages until sequenceNumber is a valid index, then
        /// appends the value there. With 1 stage and sequenceNumber 3, stages 1 to 3 are added
        /// empty and the value goes into stage 3. A negative number skips the loop, and the indexer
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void AddSequenceItem(int sequenceNumber, string value)
        {
            while (RegressionSequence.Count <= sequenceNumber)
            {
                RegressionSequence.Add(new List<string>());
            }
            RegressionSequence[sequenceNumber].Add(value);
        }
    }
}
