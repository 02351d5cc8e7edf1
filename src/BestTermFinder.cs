/*
 * Scores candidate product terms for the next step of a forward regression and returns a short
 * list to try. AttemptTerm holds one candidate pair of variable indices with its flags and last
 * fit error. These objects are shared across calls, so a Failed flag set in one call hides the
 * term from all later ones. DataCache keeps weighted four-way row sums of inputs and constants, so
 * repeated sums are computed once until Clear. BestTermFinder needs LoadResiduals before
 * ComputeBestTerm, and StartNewInvestigation rewinds its rotation through the fixed terms.
 */
using System;
using System.Collections.Generic;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// Describes one possible regresion term, which is the product
    /// of two input variables wiith respect to some regression
    /// </summary>
    internal class AttemptTerm
    {
        #region Private Instance Data

        /// <summary>
        /// Positions of the two factors in the variable list given to the methods below; the term
        /// is their product.
        /// </summary>
        public int Index1;
        public int Index2;
        public bool FailedOnFirst;
        /// <summary>
        /// Set by ComputeBestTerm when the fit gives NaN. Because the same object is reused, the
        /// term is skipped in every later call.
        /// </summary>
        public bool Failed;
        /// <summary>
        /// Excluded terms are never chosen by ComputeBestTerm, neither for the leading group nor
        /// for the ranked group.
        /// </summary>
        public bool Exclude;
        /// <summary>
        /// Fit error from the latest scoring; the ranked part of ComputeBestTerm's result is
        /// ordered by it, smallest first.
        /// </summary>
        public double FitError;
        /// <summary>
        /// A term is considered only when this is no greater than the sequence argument of
        /// ComputeBestTerm, so a larger value holds the term back until a later step.
        /// </summary>
        public int Sequence;

        #endregion // Private Instance Data

        #region Constructors

        public AttemptTerm(int index1, int index2, int sequence)
        {
            Index1 = index1;
            Index2 = index2;
            this.Sequence = sequence;
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// True when either factor behaves as an input composition; both indices must be valid
        /// positions in variables.
        /// </summary>
        public bool IsAnInputComposition(List<VariableBuildInfo> variables)
        {
            if (variables[Index1].BehavesAs(VariableType.InputComposition))
            {
                return true;
            }
            if (variables[Index2].BehavesAs(VariableType.InputComposition))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the declared Type for an exact Offset match first, then falls back to the
        /// behaviour test for compositions.
        /// </summary>
        public bool IsAnInputCompositionOrOffset(List<VariableBuildInfo> variables)
        {
            if (variables[Index1].Type == VariableType.Offset)
            {
                return true;
            }
            if (variables[Index2].Type == VariableType.Offset)
            {
                return true;
            }
            return IsAnInputComposition(variables);
        }

        #endregion // Methods
    }

    /// <summary>
    /// A cache of intermediate results, indexed by input variable.
    /// </summary>
    internal class DataCache
    {
        #region Private Instance Data

        private int _rows;
        private int _cols;
        /// <summary>
        /// Values indexed [variable, row].
        /// </summary>
        private double[,] _data;
        private double[] _weights;
        /// <summary>
        /// Four-level jagged array indexed by sorted slots. Sum allocates the levels lazily, and
        /// NaN marks a sum not yet computed.
        /// </summary>
        private double[][][][] _cache;
        /// <summary>
        /// Counters of Sum lookups; Clear does not reset them.
        /// </summary>
        private long _hit;
        private long _miss;
        /// <summary>
        /// Maps a variable index to its cache slot. Inputs and constants get consecutive slots 0,
        /// 1, 2 and so on; other variables get -1 and are never cached.
        /// </summary>
        private int[] _indexMap;
        /// <summary>
        /// Size of each cache dimension: the slotted variables plus padding, so a few new inputs
        /// fit without a Clear.
        /// </summary>
        private int _maxIndex;
        private readonly object _lock = new object();

        #endregion // Private Instance Data

        #region Constructors

        /// <summary>
        /// Rows are counted from weights, so data needs at least that many columns for each
        /// variable. Example: five variables of which three are inputs or constants, with padding
        /// 2, give slots 0 to 2 and _maxIndex 5.
        /// </summary>
        public DataCache(double[,] data, double[] weights, List<VariableBuildInfo> variables, int padding)
        {
            _cols = variables.Count;
            _rows = weights.Length;
            _data = data;

            _indexMap = new int[_cols];
            _weights = new double[_rows];
            for (int i = 0; i < _cols; ++i)
            {
                if (variables[i].IsInput || variables[i].Type == VariableType.Constant)
                {
                    _indexMap[i] = _maxIndex++;
                }
                else
                {
                    _indexMap[i] = -1;
                }
            }

            _maxIndex += padding;
            _weights = weights;
            Clear();
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Rebuilds the slot map for a grown variable list. Cached sums stay valid only if every
        /// variable keeps its old slot and the new slots fit; otherwise the cache is resized to the
        /// new count plus 10 and emptied. Example: 8 slotted variables against _maxIndex 5 give
        /// _maxIndex 18 and a fresh cache.
        /// </summary>
        public void Extend(List<VariableBuildInfo> variables)
        {
            _cols = variables.Count;
            int[] temp = new int[_cols];
            int count = 0;
            bool same = true;
            for (int i = 0; i < _cols; ++i)
            {
                if (variables[i].IsInput || variables[i].Type == VariableType.Constant)
                {
                    temp[i] = count++;
                    // Variables beyond the old map are new and cannot disagree with it.
                    if (i < _indexMap.Length)
                    {
                        if (temp[i] != _indexMap[i])
                        {
                            same = false;
                        }
                    }
                }
                else
                {
                    temp[i] = -1;
                }
            }
            if (count > _maxIndex || !same)
            {
                _maxIndex = count + 10; // add some padding
                Clear();
            }
            _indexMap = temp;
        }

        /// <summary>
        /// Drops every cached sum by replacing the top level; Sum rebuilds the lower levels on
        /// demand.
        /// </summary>
        public void Clear()
        {
            _cache = new double[_maxIndex][][][];
        }

        /// <summary>
        /// Example: _maxIndex 10 and 500 misses give 500 / 10000 = 0.05.
        /// </summary>
        public double Occupancy()
        {
            // Fraction of the four-dimensional slot space that missed, with each miss counted as
            // one filled entry.
            return (double)_miss / ((double)_maxIndex * _maxIndex * _maxIndex * _maxIndex);
        }

        /// <summary>
        /// Counts the allocated third-level arrays, each holding the sums for one sorted triple of
        /// slots, and divides by _maxIndex cubed. With _maxIndex 10 and 50 such arrays it returns
        /// 0.05.
        /// </summary>
        public double Occupancy2()
        {
            int count = 0;
            double[][][] cacheI;
            double[][] cacheJ;
            for (int i = 0; i < _maxIndex; ++i)
            {
                if ((cacheI = _cache[i]) != null)
                {
                    for (int j = 0; j < _maxIndex; ++j)
                    {
                        if ((cacheJ = cacheI[j]) != null)
                        {
                            for (int k = 0; k < _maxIndex; ++k)
                            {
                                if (cacheJ[k] != null)
                                {
                                    ++count;
                                }
                            }
                        }
                    }
                }
            }
            return (double)count / (double)(_maxIndex * _maxIndex * _maxIndex);
        }

        /// <summary>
        /// The weighted sum over rows of the product of four variables: the normal-equation sum of
        /// the terms index1*index2 and index3*index4. Sums of inputs and constants are kept, in
        /// any order of the four, until Clear.
        /// </summary>
        public double Sum(int index1, int index2, int index3, int index4)
        {
            // Mapping to slots and sorting makes every ordering of the same four variables hit one
            // entry, since the product does not depend on order; for example, slots (3,1,2,1)
            // become (1,1,2,3).
            int[] slots = { _indexMap[index1], _indexMap[index2], _indexMap[index3], _indexMap[index4] };
            System.Array.Sort(slots);
            // A negative slot means a variable that is neither input nor constant. A slot at or
            // past _maxIndex means a variable added beyond the padding. Both cases are summed
            // directly without caching.
            if (slots[0] < 0 || slots[3] >= _maxIndex)
            {
                return Compute(index1, index2, index3, index4);
            }
            // All lookups, and the compute on a miss, run under one lock, so concurrent callers
            // share the lazily built arrays but are serialised.
            lock (_lock)
            {
                double[][][] cacheI = _cache[slots[0]] ?? (_cache[slots[0]] = new double[_maxIndex][][]);
                double[][] cacheJ = cacheI[slots[1]] ?? (cacheI[slots[1]] = new double[_maxIndex][]);
                double[] cacheK = cacheJ[slots[2]];
                if (cacheK == null)
                {
                    cacheK = cacheJ[slots[2]] = new double[_maxIndex];
                    for (int l = 0; l < _maxIndex; ++l)
                    {
                        cacheK[l] = double.NaN;
                    }
                }
                // NaN marks an empty entry, so a sum that itself evaluates to NaN is recomputed
                // and counted as a miss on every call.
                if (double.IsNaN(cacheK[slots[3]]))
                {
                    ++_miss;
                    cacheK[slots[3]] = Compute(index1, index2, index3, index4);
                }
                else
                {
                    ++_hit;
                }
                return cacheK[slots[3]];
            }
        }

        /// <summary>
        /// Weighted sum over all rows; for example, two rows with weights 1 and 2, whose four
        /// values are all 2 and all 1, give 1*16 + 2*1 = 18.
        /// </summary>
        private double Compute(int index1, int index2, int index3, int index4)
        {
            double sum = 0.0;
            for (int row = 0; row < _rows; ++row)
            {
                sum += _weights[row] * _data[index1, row] * _data[index2, row] * _data[index3, row] * _data[index4, row];
            }
            return sum;
        }

        #endregion // Methods

        #region Properties

        public long Hits { get { return _hit; } }
        public long Misses { get { return _miss; } }

        #endregion // Properties
    }

    /// <summary>
    /// This class has a vew purpose within the RegressionBuilder class.
    /// It computes the best terms to select next in the regression given
    /// the errors remaining after the selected terms to date
    /// </summary>
    internal partial class BestTermFinder
    {
        #region Private Instance Data

        // Owned by parent object
        private double[] _residuals;
        private int _rowCount;
        private double[,] _values;
        private double[] _weights;
        private List<VariableBuildInfo> _variables;
        private List<FurnaceSimulationInfo> _simulations;
        private DataCache _cache;

        /// <summary>
        /// Total of all row weights, found once in the constructor.
        /// </summary>
        private double _weightSum;
        /// <summary>
        /// Weighted sums of residuals and of squared residuals, refreshed by ComputeSumY at the
        /// start of each ComputeBestTerm.
        /// </summary>
        private double _sumY;
        private double _sumYY;
        /// <summary>
        /// Terms having variable 0 as either factor, gathered from the first attemptList passed to
        /// ComputeBestTerm and kept for all later calls.
        /// </summary>
        private List<AttemptTerm> _fixedList;
        /// <summary>
        /// Round-robin position in _fixedList, carried across calls so that successive calls offer
        /// different fixed terms.
        /// </summary>
        private int _fixedCount;

        #endregion // Private Instance Data

        #region Constructors

        /// <summary>
        /// Shares the builder's value array, variable list and simulations, and the given cache and
        /// weights, rather than copying them; only the residual buffer is its own. Weights must
        /// hold at least as many entries as the builder has rows, because the sum below reads them
        /// through a pointer.
        /// </summary>
        public BestTermFinder(RegressionBuilder builder, DataCache cache, double[] weights)
        {
            _rowCount = builder.Values.GetLength(1);
            _values = builder.Values;
            _variables = builder.Variables;
            _simulations = builder.Simulations;
            _residuals = new double[_rowCount];
            _weights = weights;
            _cache = cache;
            unsafe
            {
                fixed (double* weightsfixed = _weights)
                {
                // Find the sum of weights
                    double* weight = weightsfixed;
                    for (int i = _rowCount; i > 0; --i)
                    {
                        _weightSum += *weight++;
                    }
                }
            }
        }

        #endregion // Constructors

        #region Methods

        /// <summary>
        /// Copies the first _rowCount residuals into this object's own buffer, so the caller may
        /// reuse its array; residuals must have at least that many entries.
        /// </summary>
        public void LoadResiduals(double[] residuals)
        {
            unsafe
            {
                fixed (double* residualsFixed = _residuals, targetFixed = residuals)
                {
                    double* residual = residualsFixed;
                    double* target = targetFixed;
                    for (int i = _rowCount; i > 0; --i)
                    {
                        *residual++ = *target++;
                    }
                }
            }
        }

        /// <summary>
        /// Example: weights 1 and 2 with residuals 3 and -1 give _sumY = 3 - 2 = 1 and _sumYY = 9 +
        /// 2 = 11.
        /// </summary>
        private void ComputeSumY()
        {
            _sumY = 0.0;
            _sumYY = 0.0;
            double weight;
            double residual;
            // Find the mean weighted y
            unsafe
            {
                fixed (double* weightsfixed = _weights, residualsfixed = _residuals)
                {
                    double* weights = weightsfixed;
                    double* residuals = residualsfixed;
                    for (int i = _rowCount; i > 0; --i)
                    {
                        weight = *weights++;
                        residual = *residuals++;
                        weight *= residual;
                        _sumY += weight;
                        _sumYY += residual * weight;
                    }
                }
            }
        }

        /// <summary>
        /// Restarts the rotation through the fixed terms from the first one.
        /// </summary>
        public void StartNewInvestigation()
        {
            _fixedCount = 0;
        }

        /// <summary>
        /// Builds the terms to try next in three groups. First come terms pairing the same root
        /// names as the last selected term. Next come rotating fixed terms, up to a quarter of
        /// tryLimit. Last come the best-scoring remaining candidates, ordered by fit error. A term
        /// that is failed, excluded, already in formula, or has a Sequence above sequence is never
        /// returned.
        /// </summary>
        public List<AttemptTerm> ComputeBestTerm(RegressionFormula formula, List<AttemptTerm> attemptList, int tryLimit, int sequence)
        {
            // Fix up the fixed terms
            if (_fixedList == null)
            {
                _fixedList = new List<AttemptTerm>();
                foreach (AttemptTerm item in attemptList)
                {
                    // Any term with variable 0 as a factor joins the fixed list. The list is built
                    // only once, so later calls do not change it.
                    if (item.Index1 == 0 || item.Index2 == 0)
                    {
                        _fixedList.Add(item);
                    }
                }
            }

            List<AttemptTerm> termList = new List<AttemptTerm>();
            // For example, tryLimit 20 allows 5 leading terms before the rotation below stops.
            int fixedLimit = tryLimit / 4;

            // We first traverse the list of terms, finding those that are the 
            // same as the last term selected
            if (formula.Count > 1)
            {
                // Root names of the most recently added term, matched below in either order.
                string rootName1 = _variables[formula.Index1[formula.Count - 1]].RootName;
                string rootName2 = _variables[formula.Index2[formula.Count - 1]].RootName;
                foreach (AttemptTerm item in attemptList)
                {
                    if (item.Sequence <= sequence)
                    {
                        string itemName1, itemName2;
                        itemName1 = _variables[item.Index1].RootName;
                        itemName2 = _variables[item.Index2].RootName;
                        if ((itemName1 == rootName1 && itemName2 == rootName2)
                            || (itemName1 == rootName2 && itemName2 == rootName1))
                        {
                            // If they are the same feed, just different stages
                            // And not previously selected
                            if (!item.Failed && !item.Exclude && !formula.IsAlreadyRegressed(item.Index1, item.Index2))
                            {
                                termList.Add(item);
                            }
                        }
                    }
                }
            }

            // Now we choose some fixed terms out of the total list
            // These give us global selection
            for (int i = 0; i < _fixedList.Count; ++i)
            {
                // The same-root terms count towards this limit but are not capped themselves, so
                // many of them can leave no room for fixed terms.
                if (termList.Count >= fixedLimit)
                {
                    break;
                }
                // The pointer advances even past rejected terms and wraps to 0, so each call
                // resumes where the last one stopped; at most one full pass is made.
                AttemptTerm fixedTerm = _fixedList[_fixedCount++];
                if (_fixedCount == _fixedList.Count)
                {
                    _fixedCount = 0;
                }
                if (!fixedTerm.Failed 
                    && !fixedTerm.Exclude
                    && fixedTerm.Sequence <= sequence
                    && !formula.IsAlreadyRegressed(fixedTerm.Index1, fixedTerm.Index2))
                {
                    termList.Add(fixedTerm);
                }
            }
            // Entries before this index are returned as chosen. Only entries from here on are
            // ranked and displaced by the scoring pass.
            fixedLimit = termList.Count;

            // The residual sums must match the loaded residuals before any term is scored.
            ComputeSumY();
            // The delegate may run on several threads, so every read and write of termList happens
            // under _sync.
            Parallel<AttemptTerm>.ForEach(attemptList,
                delegate(ref Object dataContext, AttemptTerm term)
                {
                    if (term.Failed || term.Exclude || term.Sequence > sequence)
                    {
                        return;
                    }
                    if (formula.IsAlreadyRegressed(term.Index1, term.Index2))
                    {
                        return;
                    }
                    lock (_sync)
                    {
                        // Skips terms already placed in the leading group, which would otherwise
                        // be listed twice.
                        if (termList.Contains(term))
                        {
                            return;
                        }
                    }

                    double coefficientX, coefficientY, fitError;
                    ComputeCoefficients(term.Index1, term.Index2, out coefficientX, out coefficientY, out fitError);
                    // A NaN in any output marks the term failed for good, because the flag stays
                    // on the shared object.
                    if (Double.IsNaN(coefficientX) || Double.IsNaN(coefficientY) || Double.IsNaN(fitError))
                    {
                        // Abandoned this path
                        term.Failed = true;
                        return;
                    }
                    term.FitError = fitError;
                    AttemptTerm candidate = term;
                    lock (_sync)
                    {
                        // Walks the ranked entries and swaps whenever the carried term is better,
                        // so the ranked part stays in ascending FitError and the carried term ends
                        // as the worst. Example: ranked errors 3 and 5 with a new 4 become 3 and
                        // 4, carrying 5.
                        for (int k = fixedLimit; k < termList.Count; ++k)
                        {
                            // Is the latest candidate better ?
                            if (candidate.FitError < termList[k].FitError)
                            {
                                // if so, swap the 'latest' to any of the selected
                                AttemptTerm newCandidate = candidate;
                                candidate = termList[k];
                                termList[k] = newCandidate;
                            }
                        }

                        // If there is room in the required selection
                        if (termList.Count < tryLimit)
                        {
                            // When the list is full, the carried term, now the worst of the ranked
                            // entries and the newcomer, is dropped.
                            termList.Add(candidate);
                        }
                    }
                });

            return termList;
        }

        #endregion // Methods
        #region _sync

        /// <summary>
        /// Guards termList inside the parallel pass of ComputeBestTerm. As a field initializer, it
        /// exists before any method runs.
        /// </summary>
        private object _sync = new object();

        #endregion
    }
}
