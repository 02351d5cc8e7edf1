using BelneLia.Common.Library;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// One regression is a formula about one output feed as a function of several input
    /// variables. It is defined by a vector of coefficients and terms.
    /// </summary>
    /// <remarks>
    /// Each term is of the form Coefficient[i]*variable(Index1[i])*variable(Index2[i]).
    /// The coefficients are calculated by the RegressionBuilder, being the least squares
    /// fit of the equation to a given output.
    /// </remarks>
    internal class RegressionFormula
    {
        #region Private Instance Data

        /// <summary>
        /// Number of terms filled so far; slots from here up to Limit are unused and must not be
        /// read.
        /// </summary>
        private int _count; // for new terms during construction

        /// <summary>
        /// The RMS error in the fit
        /// </summary>
        private double _fit;

        private double _error ;
        private double _minimum;
        private double _maximum;
        private int _howManyNegative;
        private double _mostNegative;
        private double _negativeError;
        #endregion // Private Instance Data

        #region Data Members

        /// <summary>
        /// The Index1 member is the index of the variable in the multipler that
        /// is the first variable.
        /// </summary>
        public int[] Index1;

        /// <summary>
        /// The Index2 member is the index of the variable in the multipler that
        /// is the second variable.
        /// </summary>
        public int[] Index2;

        /// <summary>
        /// The Coefficient member is the multiplier 
        /// </summary>
        public double[] Coefficient;

        #endregion // Data Members

        #region Properties

        /// <summary>
        /// The number of terms
        /// </summary>
        public int Count { get { return _count; } }

        /// <summary>
        /// Goodness of fit; Disparity treats 1.0 as a perfect fit, so a larger value ranks better.
        /// </summary>
        public double Fit { get { return _fit; } set { _fit = value; } }
        public double Error { get { return _error; } set { _error = value; } }
        public double Minimum { get { return _minimum; } set { _minimum = value; } }
        public double Maximum { get { return _maximum; } set { _maximum = value; } }
        public int HowManyNegative { get { return _howManyNegative; } set { _howManyNegative = value; } }
        public double MostNegative { get { return _mostNegative; } set { _mostNegative = value; } }
        public double NegativeError { get { return _negativeError; } set { _negativeError = value; } }

        /// <summary>
        /// A dimensionless ranking of badness
        /// </summary>
        public double Disparity { get { return (1.0 - _fit) * _error * 1000 * 1000; } }

        /// <summary>
        /// Appends at the next free slot without a bounds check, so adding more than termLimit
        /// terms throws IndexOutOfRangeException.
        /// </summary>
        public void Add(int index1, int index2, double coefficient)
        {
            Index1[_count] = index1;
            Index2[_count] = index2;
            Coefficient[_count] = coefficient;
            ++_count;
        }

        /// <summary>
        /// Arrays are sized once to termLimit and never grow; Count starts at zero.
        /// </summary>
        public RegressionFormula(int termLimit)
        {
            Index1 = new int[termLimit];
            Index2 = new int[termLimit];
            Coefficient = new double[termLimit];
        }

        /// <summary>
        /// Arrays are cloned so the copy can be extended or trimmed without changing this formula's
        /// terms.
        /// </summary>
        public RegressionFormula(RegressionFormula copy)
        {
            _count = copy._count;
            Index1 = (int[])copy.Index1.Clone();
            Index2 = (int[])copy.Index2.Clone();
            Coefficient = (double[])copy.Coefficient.Clone();

            _fit = copy._fit;
            _error = copy._error;
            _mostNegative = copy._mostNegative;
            _minimum = copy._minimum;
            _maximum = copy._maximum;
            _howManyNegative = copy._howManyNegative;
            _negativeError = copy._negativeError;
        }

        /// <summary>
        /// Returns a new formula with one more term, leaving this one unchanged, so a caller can
        /// try a candidate and discard it.
        /// </summary>
        public RegressionFormula CloneAdd(int index1, int index2, double coefficient)
        {
            RegressionFormula fitter = new RegressionFormula(this);
            fitter.Add(index1, index2, coefficient);
            return fitter;
        }

        /// <summary>
        /// Matches ordered pairs only, so (a,b) and (b,a) count as different terms.
        /// </summary>
        public bool IsAlreadyRegressed(int index1, int index2)
        {
            for (int i = 0; i < _count; ++i)
            {
                if (this.Index1[i] == index1 && this.Index2[i] == index2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// common routine across correlation classes to write out the
        /// fully named correlation factors.
        /// </summary>
        /// <param name="output"></param>
        /// <param name="term"></param>
        private static void WriteFactor(XmlWriter output, string term)
        {
            output.WriteStartElement("factor");
            int index;
            // Titles such as "log(X)" split into modifier "log" and name "X"; a "(" at position 0
            // is not treated as a modifier.
            if ((index = term.IndexOf('(')) > 0 && term[term.Length - 1] == ')')
            {
                output.WriteAttributeString("modifier", term.Substring(0, index));
                term = term.Substring(index + 1, term.Length - index - 2);
            }
            output.WriteAttributeString("name", term);
            output.WriteEndElement();
        }

        public int Limit { get { return this.Index1.Length; } }

        /// <summary>
        /// Returns quietly on a null writer; names must be indexable by every Index1 and Index2 in
        /// use.
        /// </summary>
        public void WriteXml(XmlWriter output, string regressionName, List<VariableBuildInfo> names)
        {
            if (output == null)
            {
                return;
            }
            // Without a name, bare term elements are written into whatever element the caller has
            // open.
            if (!String.IsNullOrEmpty(regressionName))
            {
                output.WriteStartElement("correlation");
                output.WriteAttributeString("output", regressionName);
            }
            for (int i = 0; i < this.Count; ++i)
            {
                // Zero-coefficient terms are left out of the XML, so reading it back gives fewer
                // terms than Count.
                if (this.Coefficient[i] != 0.0)
                {
                    output.WriteStartElement("term");
                    output.WriteAttributeString("coefficient", this.Coefficient[i].ToString(CultureInfo.InvariantCulture));
                    WriteFactor(output, names[this.Index1[i]].Title);
                    WriteFactor(output, names[this.Index2[i]].Title);
                    output.WriteEndElement();
                }
            }

            if (!String.IsNullOrEmpty(regressionName))
            {
                output.WriteEndElement();
            }
        }

        /// <summary>
        /// Remove the specified term i, and shuffle other terms down one place.
        /// </summary>
        /// <param name="i"></param>
        public void Remove(int i)
        {
            // Out-of-range indices are ignored; the slot past the new Count keeps its stale
            // values.
            if (i >= 0 && i < _count)
            {
                for (int j = i+1; j < _count; ++j)
                {
                    Index1[j - 1] = Index1[j];
                    Index2[j - 1] = Index2[j];
                    Coefficient[j - 1] = Coefficient[j];
                }
                --_count;
            }
        }
        #endregion // Properties
    }
}
