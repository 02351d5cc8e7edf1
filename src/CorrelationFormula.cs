using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Furnace.Properties;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// This class encapsulates the information of a furnace correlation to an output product
    /// Essentially it represents the sum of several terms of the form :
    /// 
    /// term = c * f(input(i)) * f(input(j))
    /// 
    /// where c is a number, input is can be an input to the furnace (or the operating
    /// conditions) or output from a simulation, and f can be unity, or various functions
    /// </summary>
    public class CorrelationTerm
    {
        #region Private Instance Data
        internal CorrelationFactor _owner;
        internal int _index;
        internal CorrelationFunction _modifier;
        internal CorrelationTermType _type;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        internal CorrelationTerm(CorrelationFactor owner)
        {
            _owner = owner;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Zero based index of the input, lump or output name.
        /// </summary>
        public int Index { get { return _index; } }

        /// <summary>
        /// Non-linear operator to be applied on the index value before multiplication
        /// </summary>
        public CorrelationFunction Modifier { get { return _modifier; } }

        /// <summary>
        /// Whether this is an input, equation, input lump or output term.
        /// </summary>
        public CorrelationTermType Type { get { return _type; } }

        /// <summary>
        /// Parent object to which this is associated.
        /// </summary>
        public CorrelationFactor Owner { get { return _owner; } }

        /// <summary>
        /// Name of input or output variable
        /// </summary>
        public string Name
        {
            get
            {
                switch (_type)
                {
                    case CorrelationTermType.Input: 
                    case CorrelationTermType.Equation: 
                        // Equation terms share the input name list, because their index is an
                        // input index.
                        return _owner.Owner.Owner.Inputs[_index];
                    case CorrelationTermType.Output:
                        // The "_Output" suffix is what ReadXml uses to tell an output reference
                        // from an input.
                        return _owner.Owner.Owner.Outputs[_index] + "_Output";
                    case CorrelationTermType.InputLump: 
                        return _owner.Owner.Owner.Lumps[_index].Name;
                    default: 
                        return string.Empty;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Represent self in inline formula form.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string text = this.Name;
            // The constant input adds nothing to the rendered formula, because multiplying by it
            // is implicit.
            if (_type == CorrelationTermType.Input && string.Compare(text, "constant", true, CultureInfo.InvariantCulture) == 0)
            {
                return string.Empty; // constant
            }

            if (_modifier == null)
            {
                return "*" + text;
            }
            return _modifier.Render(text);
        }

        /// <summary>
        /// A null modifier and the "value" modifier count as equal, and the hash below follows the
        /// same rule.
        /// </summary>
        public override bool Equals(object obj)
        {
            CorrelationTerm other = obj as CorrelationTerm;
            if (other != null && other._index == _index && other._type == _type)
            {
                return (other._modifier == null ? CorrelationFunctionValue.Id : other._modifier.Modifier) == (_modifier == null ? CorrelationFunctionValue.Id : _modifier.Modifier);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return _index.GetHashCode() ^ _type.GetHashCode()
                ^ (_modifier == null ? CorrelationFunctionValue.Id : _modifier.Modifier).GetHashCode();
        }

        /// <summary>
        /// The data has not had any function applied to it.
        /// </summary>
        /// <returns></returns>
        public double UnmodifiedValue()
        {
            CorrelationFormulaSet owner = _owner.Owner.Owner;
            double data;
            switch (_type)
            {
                case CorrelationTermType.Equation:
                    data = owner.Equations[_index].Value;
                    break;
                case CorrelationTermType.Input:
                    data = owner.InputData(_index);
                    break;
                case CorrelationTermType.InputLump:
                    data = owner.LumpData(_index);
                    break;
                case CorrelationTermType.Output:
                    data = owner.RawOutputData(_index);
                    break;
                default:
                    throw new InvalidDataException();
            }

            // NaN is rejected here so that a bad input fails with the variable and term named,
            // rather than spreading silently.
            if (Double.IsNaN(data))
            {
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
                    "Invalid value (NaN) for {0} in term \"{1}\" in correlation for {2}.", Name, _owner.ToString(), _owner.Owner.Output));
            }
            return data;
        }

        /// <summary>
        /// The raw data, to which a function may then be applied.
        /// </summary>
        /// <returns></returns>
        public double Value()
        {
            double data = UnmodifiedValue();
            if (_modifier != null)
            {
                data = _modifier.Value(data);
            }
            return data;
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteAttributeString("name", Name);
            if (_modifier != null)
            {
                writer.WriteAttributeString("modifier", _modifier.Modifier);
            }
        }

        /// <summary>
        /// Read back the data, resolving the input name now.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XPathNavigator reader)
        {
            CorrelationFormulaSet owner = _owner.Owner.Owner;
            // A missing factor node falls back to the constant input; if that name is not found,
            // it falls through to the XmlException.
            if (reader == null)
            {
                _modifier = null;
                _type = CorrelationTermType.Input;
                _index = (owner.GetInputNameIndex(FurnaceSupport.FixedInputs[0]) ?? -1);
                if (_index >= 0)
                {
                    return;
                }
            }
            else
            {
                _modifier = CorrelationFunction.GetFunction(reader.GetAttribute("modifier", string.Empty));
                // Names are compared in upper case, so the match ignores case.
                string text = reader.GetAttribute("name", string.Empty).ToUpperInvariant();
                if (text.EndsWith("_OUTPUT"))
                {
                    // 7 is the length of "_OUTPUT".
                    text = text.Substring(0, text.Length - 7);
                    for (int i = 0; i < owner.Outputs.Count; ++i)
                    {
                        if (owner.Outputs[i].ToUpperInvariant() == text)
                        {
                            _index = i;
                            _type = CorrelationTermType.Output;
                            return;
                        }
                    }
                }
                else
                {
                    // Lumps are checked before inputs, so a lump wins over an input of the same
                    // name.
                    for (int i = 0; i < owner.Lumps.Count; ++i)
                    {
                        if (owner.Lumps[i].Name.ToUpperInvariant() == text)
                        {
                            _index = i;
                            _type = CorrelationTermType.InputLump;
                            return;
                        }
                    }
                    for (int i = 0; i < owner.Inputs.Count; ++i)
                    {
                        if (owner.Inputs[i].ToUpperInvariant() == text)
                        {
                            _index = i;
                            // An input that has an equation is evaluated through the equation
                            // instead of raw input data.
                            if (owner.Equations[i] == null)
                            {
                                _type = CorrelationTermType.Input;
                            }
                            else
                            {
                                _type = CorrelationTermType.Equation;
                            }
                            return;
                        }
                    }
                }
            }
            throw new XmlException(String.Format(CultureInfo.CurrentCulture, Properties.Resources.FactorNameNotFound,
                reader == null ? FurnaceSupport.FixedInputs[0] : reader.GetAttribute("name", string.Empty)));
        }

        public bool IsConstant
        {
            get
            {
                // Only the unmodified constant input counts; a modified constant is a real term.
                return _modifier == null && _type == CorrelationTermType.Input
                    && Name.ToUpperInvariant() == FurnaceSupport.FixedInputs[0].ToUpperInvariant();
            }
        }
        #endregion
    }

    public class CorrelationFactor
    {
        #region Private Instance Data

        internal CorrelationFormula _owner;
        internal CorrelationTerm _term1;
        internal CorrelationTerm _term2;
        internal double _coefficient;

        #endregion

        #region Constructors

        internal CorrelationFactor(CorrelationFormula owner)
        {
            _owner = owner;
        }

        #endregion Constructors

        #region Properties

        public CorrelationTerm Term1 { get { return _term1; } }

        public CorrelationTerm Term2 { get { return _term2; } }

        public CorrelationFormula Owner { get { return _owner; } }

        public double Coefficient { get { return _coefficient; } }

        internal void SetCoefficient(double value)
        {
            _coefficient = value;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// This is the value as computed by the equation, in the current environment.
        /// </summary>
        /// <returns></returns>
        public double Value()
        {
            return _coefficient * _term1.Value() * _term2.Value();
        }

        /// <summary>
        /// Return a meaningful inline version of this object eg
        /// "+5.5*INPUT(1)*INPUT(3)";
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string term1;
            string text;
            if (_coefficient < 0)
            {
                text = "- " + Math.Abs(_coefficient).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                text = "+ " + this.Coefficient.ToString(CultureInfo.InvariantCulture);
            }

            term1 = this._term1.ToString();
            text += term1;
            // Equal terms render as one squared factor; the constant squared renders as nothing.
            if (_term1.Equals(_term2))
            {
                if (!string.IsNullOrEmpty(term1))
                {
                    // assume we can square the parameter - cube and applying other nonlinear
                    // functions generally does not makes sense.
                    text += "^2";
                }
            }
            else
            {
                text += this._term2.ToString();
            }
            return text;
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // XmlConvert keeps the text culture-invariant so that ReadXml can parse it back.
            writer.WriteAttributeString("coefficient", XmlConvert.ToString(_coefficient));
            writer.WriteStartElement("factor");
            _term1.WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteStartElement("factor");
            _term2.WriteXml(writer);
            writer.WriteEndElement();
        }

        public void ReadXml(XPathNavigator reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            _coefficient = XmlConvert.ToDouble(reader.GetAttribute("coefficient", string.Empty));
            _term1 = new CorrelationTerm(this);
            // XPath positions are 1-based; a missing factor gives null, which CorrelationTerm
            // turns into the constant.
            _term1.ReadXml(reader.SelectSingleNode("factor[1]"));
            _term2 = new CorrelationTerm(this);
            _term2.ReadXml(reader.SelectSingleNode("factor[2]"));
        }

        #endregion Methods
    }

    public class CorrelationFormula
    {
        #region Private Instance Data
        /// <summary>
        /// Reference to object holding the global information about inputs and outputs
        /// </summary>
        private CorrelationFormulaSet _owner;

        /// <summary>
        /// collection of terms, each a coefficient and two factors.
        /// </summary>
        private List<CorrelationFactor> _factors;

        /// <summary>
        /// The index of the output name in the global names list held by CorrelationFormulaSet
        /// we dont save the name - that way the order of the outputs can vary and be related
        /// to the order of the burn columns in some other export table.
        /// </summary>
        private int _outputIndex;

        /// <summary>
        /// If this is true then the output of the equation is really the exponential of the
        /// value computed using the correlation.  This is helpful because it means the output
        /// can never be zero, and always positively correlated to the fit data.
        /// </summary>
        private bool _logDomain;

        /// <summary>
        /// True if this is proved a correlation of a normalisable value (e.g. composition but not heatofreaction.
        /// </summary>
        private bool _isNormalisable;
        /// <summary>
        /// True if this correlates to a composition output.
        /// </summary>
        private bool _isComposition;

        /// <summary>
        /// This supplies the 'fitness' of overall fit of the data to the correlation where zero indicates perfect correlation
        /// and data that deviate more widely from the fit are larger numbers
        /// </summary>
        private double _rmsError = double.NaN;
        private double _correlationCoefficient = double.NaN;

        private double _fractionalError = double.NaN;
        private double _meanDeviation = double.NaN;
        private double _minimum = double.NaN;
        private double _maximum = double.NaN;

        #endregion // Private Instance Data

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="outputIndex"></param>
        /// <param name="xml"></param>
        /// <param name="correlationCoefficient"></param>
        /// <param name="rmsError"></param>
        internal CorrelationFormula(CorrelationFormulaSet owner, int outputIndex, XPathNavigator xml, double correlationCoefficient, double rmsError)
        {
            _owner = owner;
            _factors = new List<CorrelationFactor>();
            _correlationCoefficient = correlationCoefficient;
            _rmsError = rmsError;
            _outputIndex = outputIndex;
            if (xml != null)
            {
                this.ReadXml(xml);
            }

            // Depends on Output and therefore on _outputIndex, so this must come after the index
            // is assigned.
            _isComposition = FurnaceSupport.CompositionNames.Contains(Output);
            // But exceptionally, it is not normalisable if we are explicitly matching it.
            if (_isComposition && !FurnaceSupport.KeyComponents.Contains(Output))
            {
                _isNormalisable = true;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Owner is necessary because so many entities are shared
        /// between different instances of the object that referring
        /// to the single collection owner avoids confusion.
        /// </summary>
        public CorrelationFormulaSet Owner { get { return _owner; } }
        /// <summary>
        /// Overall goodness of fit of this correlation
        /// to the fit data.  Zero is best.
        /// </summary>
        public double RmsError { get { return _rmsError; } }

        public double CorrelationCoefficient { get { return _correlationCoefficient; } }

        /// <summary>
        /// The minimum of the simulation data
        /// </summary>
        public double Minimum
        {
            get { return _minimum; }
            protected set { _minimum = value; }
        }

        /// <summary>
        /// A decomposition into the kind of output this is
        /// </summary>
        public bool IsNormalisable
        {
            get { return _isNormalisable; }
            protected set { _isNormalisable = value; }
        }

        /// <summary>
        /// A decomposition into the kind of output this is
        /// </summary>
        public bool IsComposition
        {
            get { return _isComposition; }
            protected set { _isComposition = value; }
        }

        public double Maximum
        {
            get { return _maximum; }
            protected set { _maximum = value; }
        }

        /// <summary>
        /// The output being correlated.
        /// </summary>
        public int OutputIndex { get { return _outputIndex; } protected set { _outputIndex = value; } }

        /// <summary>
        /// If this is true then the output of the equation is really the exponential of the
        /// value computed using the correlation.  This is helpful because it means the output
        /// can never be zero, and always positively correlated to the fit data.
        /// </summary>
        public bool IsLogDomain { get { return _logDomain; } }

        /// <summary>
        /// Defines the quality of the fit that is better when this number is smaller. (one if it was never assigned)
        /// </summary>
        public double FractionalError { get { if (!double.IsNaN(_fractionalError)) { return _fractionalError; } return 1; } set { _fractionalError = value;  } }

        public double MeanDeviation { get { return _meanDeviation; } }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// A missing or empty attribute gives NaN instead of throwing, so older files still load.
        /// </summary>
        private static double ReadAttribute(XPathNavigator input, string name)
        {
            string test = input.GetAttribute(name, string.Empty);
            if (string.IsNullOrEmpty(test))
            {
                return double.NaN;
            }
            else
            {
                return XmlConvert.ToDouble(test);
            }
        }

        public void ReadXml(XPathNavigator input)
        {
            _minimum = ReadAttribute(input, "simulationDataMinimum");
            _maximum = ReadAttribute(input, "simulationDataMaximum");
            _meanDeviation = ReadAttribute(input, "meanDeviation");
            _fractionalError = ReadAttribute(input, "fractionalError");
            _rmsError = ReadAttribute(input, "error");
            _correlationCoefficient = ReadAttribute(input, "correlation");

            // Any other domain value, or none, means linear.
            _logDomain = input.GetAttribute("domain", string.Empty) == "log";
            // Reading replaces all factors instead of appending to them.
            _factors.Clear();
            XPathNodeIterator terms = input.Select("term");
            while (terms.MoveNext())
            {
                CorrelationFactor factor = new CorrelationFactor(this);
                factor.ReadXml(terms.Current);
                _factors.Add(factor);
            }
        }

        /// <summary>
        /// Get the raw value suitable for comparison to the fitted data
        /// </summary>
        /// <returns></returns>
        internal double RawValue()
        {
            double data = 0;
            foreach (CorrelationFactor factor in _factors)
            {
                data += factor.Value();
            }
            return data;
        }

        /// <summary>
        /// Debugging function to indicate problems.
        /// </summary>
        /// <returns></returns>
        internal string RawValueProblems()
        {
            StringBuilder sb = new StringBuilder();
            foreach (CorrelationFactor factor in _factors)
            {
                if (double.IsNaN(factor.Value()))
                {
                    if (sb.Length != 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(factor.ToString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Assuming the input data has been set up, compute the output from
        /// the correlation, handling the Log domain case if appropriate.
        /// </summary>
        /// <returns></returns>
        public double Value()
        {
            // Reads the value held by the owner rather than summing _factors, so the owner must
            // already have computed the raw outputs.
            double value = _owner.RawOutputData(_outputIndex);
            if (_logDomain)
            {
                return Math.Exp(value);
            }
            return value;
        }

        /// <summary>
        /// Recomputes from the factors while logging each one, so the result can differ from Value
        /// if the owner's cached output is stale.
        /// </summary>
        public double ExplainValue(IMessage log)
        {
            double result = 0.0;
            log.Log(MessageType.Info, "Regression calculation of " + _owner.Outputs[_outputIndex]);
            foreach (CorrelationFactor factor in _factors)
            {
                double t1 = factor.Term1.Value();
                double t2 = factor.Term2.Value();
                double term = factor.Coefficient * t1 * t2;
                result += term;
                log.Log(MessageType.Info, String.Format(CultureInfo.CurrentCulture, "  {0} : {1}, {3}={2}, {5}={4} => {6} * {7} * {8}", term, factor,
                    factor.Term1.UnmodifiedValue(), factor.Term1.Name, factor.Term2.UnmodifiedValue(), factor.Term2.Name, factor.Coefficient, t1, t2));
            }
            if (IsLogDomain)
            {
                result = Math.Exp(result);
            }
            log.Log(MessageType.Info, String.Format(CultureInfo.CurrentCulture, "Sum = {0}", result));
            return result;
        }

        /// <summary>
        /// Step through the terms in the internal set of factors
        /// </summary>
        public List<CorrelationFactor> Factor { get { return _factors; } }

        /// <summary>
        /// The number of factors
        /// </summary>
        public int Count { get { return _factors.Count; } }

        /// <summary>
        /// Show the the correlation in inline form eg Plot[i] = 55.9 * INPUT[1] -22.0 * REACTION[7].
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.AppendFormat("{0} =", this.Output);
            if (IsLogDomain)
            {
                text.Append(" exp(");
            }
            foreach (CorrelationFactor factor in _factors)
            {
                // The text already starts with the output name, so this branch never runs.
                if (text.Length == 0)
                {
                    text.Append(factor.Coefficient);
                }
                text.Append(" ");
                text.Append(factor.ToString());
            }
            if (IsLogDomain)
            {
                text.Append(" )");
            }

            return text.ToString();
        }

        public string Output
        {
            get
            {
                if (_outputIndex >= 0)
                {
                    return _owner.Outputs[_outputIndex];
                }
                return string.Empty;
            }
        }
        #endregion // Methods
    }
}
