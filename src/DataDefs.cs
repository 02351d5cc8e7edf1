/*
 * Holds the descriptive data used when correlations are built and evaluated. VariableInfo and
 * VariableBuildInfo describe each variable: its name, its role, its range and the other variables
 * it cannot be combined with. CorrelationFormulaSet reads a regression XML document into per-input
 * ranges, equations, lumps and one correlation per output. It keeps a single buffer laid out as
 * inputs, then lump totals, then outputs. SetData fills the inputs and resets the rest to NaN, and
 * LumpData, RawOutputData and NormalisedValues then compute and cache the missing values on
 * demand. FurnaceSimulationInfo carries the attributes of one simulation run, read from an XML
 * node or copied.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace.Properties;

namespace BelneLia.Ethylene.Furnace
{
   /// <summary>
   /// Describes one variable: a root name, an optional modifier that wraps that name, a primary
   /// type, a fitting type, range statistics and a set of behavioural types seeded from the primary
   /// type.
   /// </summary>
   public class VariableInfo
   {
      #region Fields (7) 

      /// <summary>
      /// Only the three-argument constructor and the copy constructor can set this; the property
      /// exposes it read-only.
      /// </summary>
      private FittingType _fitType;

      private Arithmetic _equation;

      private double _max;

      private double _mean;

      private double _min;

      private string _title;

      private VariableType _type;

      // BelneLia model refit - Added for correlation form editor
      private CorrelationFunction _modifier;
      /// <summary>
      /// Initialised at declaration so that every constructor, including the parameterless one, has
      /// a list to add to. The Type setter resets it to just the primary type.
      /// </summary>
      private List<VariableType> _behaviouralTypes = new List<VariableType>();
      // BelneLia model refit end

      #endregion Fields 

      #region Constructors (2) 

      public VariableInfo()
      {
      }

      public VariableInfo(string title, VariableType type)
      {
         _title = title;
         // Assigns through the property rather than the field so the behaviour list starts out
         // containing the primary type.
         Type = type;
      }

      public VariableInfo(string title, VariableType type, FittingType fittingType)
      {
         _title = title;
         Type = type;
         _fitType = fittingType;
      }

      // BelneLia preflight fix - Copy constructor to audit that there are no members that may be copied by value only
      public VariableInfo(VariableInfo copy)
      {
         _title = copy._title;
         // Copies the entries into this instance's own list, so later AddBehaviour calls on the
         // copy leave the original unchanged.
         _behaviouralTypes.AddRange(copy._behaviouralTypes);
         // The equation and the modifier are shared by reference, so the copy and the original
         // point at the same objects.
         _equation = copy._equation;
         _fitType = copy._fitType;
         _max = copy._max;
         _mean = copy._mean;
         _min = copy._min;
         _modifier = copy._modifier;
         // Sets the field directly rather than Type, because the property setter would clear the
         // behaviour list copied above.
         _type = copy._type;
      }
      // BelneLia preflight fix end

      #endregion Constructors 

      #region Properties (11) 

      // BelneLia model refit - Added for correlation form editor
      public CorrelationFunction Modifier
      {
         get { return _modifier; }
         set { _modifier = value; }
      }
      // This uses the XML specification to build a name
      //
      public string Title
      {
         get
         {
            // When a modifier with non-empty Xml is present, the modifier wraps the root name. For
            // example, Xml "f" with root name "X" gives "f(X)".
            if (IsModified)
               return _modifier.Xml + "(" + _title + ")";
            return _title;
         }
      }
      // This is the name species in the basis property (basis.txt)
      //
      public string RootName
      {
         // Holds the unwrapped name. Setting it also changes what Title returns.
         get { return _title; }
         set { _title = value; }
      }
      // BelneLia model refit end

      public VariableType Type
      {
         get { return _type; }
         set
         {
            // Replacing the type drops every behaviour added through AddBehaviour and leaves only
            // the new type.
            _type = value;

            // BelneLia model refit - Behavioural types
            _behaviouralTypes.Clear();
            AddBehaviour(_type);
            // BelneLia model refit end
         }
      }

      public FittingType FittingType
      {
         get { return _fitType; }
      }


      public double Mean
      {
         get { return _mean; }
         set { _mean = value; }
      }

      public double Max
      {
         get { return _max; }
         set { _max = value; }
      }

      public double Min
      {
         get { return _min; }
         set { _min = value; }
      }

      public double Range
      {
         // Not clamped: if Min exceeds Max the result is negative. For example, Min 2 and Max 5
         // give 3.
         get { return _max - _min; }
      }

      public override string ToString()
      {
         // Formats the numbers with up to four significant digits in the current culture, so a
         // minimum of 0.123456 appears as 0.1235.
         return String.Format(CultureInfo.CurrentCulture, "{0} ({1} {2:G4}/{3:G4}/{4:G4} {5})",
            Title, _type, _min, _mean, _max, _fitType);
      }

      public bool IsInput
      {
         get
         {
            // Decided by the primary type only; behaviours added through AddBehaviour do not
            // count. Any type not listed here is neither an input nor an output.
            switch (_type)
            {
               case VariableType.Offset:
               case VariableType.Constant:
               case VariableType.Input:
               case VariableType.InputComposition:
                  return true;
               default:
                  return false;
            }
         }
      }

      // BelneLia model refit - Properties used in correlation building
      public bool IsModified
      {
         // A modifier whose Xml is null or empty counts as unmodified, so Title falls back to the
         // root name.
         get { return _modifier != null && !String.IsNullOrEmpty(_modifier.Xml); }
      }

      public bool IsOutput
      {
         get
         {
            switch (_type)
            {
               case VariableType.Output:
               case VariableType.OutputComposition:
                  return true;
               default:
                  return false;
            }
         }
      }

      public Arithmetic Equation
      {
         get { return _equation; }
         set { _equation = value; }
      }
      // BelneLia model refit end

      #endregion Properties 

      #region BelneLia model refit - Behaviours
      public void AddBehaviour(VariableType behaviourType)
      {
         // Duplicates are ignored, so BehavesAs answers the same however often a type is added.
         if (!_behaviouralTypes.Contains(behaviourType))
            _behaviouralTypes.Add(behaviourType);
      }

      public bool BehavesAs(VariableType behaviourType)
      {
         return _behaviouralTypes.Contains(behaviourType);
      }
      #endregion BelneLia model refit - Behaviours
   }


   /// <summary>
   /// Wrapper for <see cref="CorrelationFormula"/> for the custom editor
   /// </summary>
   public class CustomCorrelationFormula : CorrelationFormula
   {
      /// <summary>
      /// Starts with no source node and flags itself as a normalisable composition. As a result,
      /// NormalisedValues always scales it along with the other adjustable composition outputs.
      /// </summary>
      public CustomCorrelationFormula(CorrelationFormulaSet owner, int outputIndex)
         : base(owner, -1, null, 0.0, 0.0)
      {
         IsComposition = true;
         IsNormalisable = true;
         OutputIndex    = outputIndex;
      }

      /// <summary>
      /// Merges another formula into this one by adding up coefficients of factors that share the
      /// same pair of terms, and widens the range to cover both formulas.
      /// </summary>
      public void Combine(CorrelationFormula component)
      {
         // A null component changes nothing.
         if (component == null)
            return;

         // Log-domain components are rejected with an ArgumentException before any range or factor
         // is touched.
         if (component.IsLogDomain)
            throw new ArgumentException("Cannot combine log domain correlations", "component");

         // For the components
         if (double.IsNaN(Minimum))
         {
            Minimum = component.Minimum;
            Maximum = component.Maximum;
         }
         else
         {
            Minimum = Math.Min(Minimum, component.Minimum);
            Maximum = Math.Max(Maximum, component.Maximum);
         }

         foreach (CorrelationFactor sfactor in component.Factor)
         {
            // Look for a match
            bool     found  = false;
            foreach (CorrelationFactor ownFactor in Factor)
            {
               // Term order does not matter. An own factor A·B with coefficient 0.2 and a
               // component factor B·A with 0.3 merge into A·B with 0.5.
               if ((ownFactor.Term1.Equals(sfactor.Term1) && ownFactor.Term2.Equals(sfactor.Term2)) ||
                   (ownFactor.Term1.Equals(sfactor.Term2) && ownFactor.Term2.Equals(sfactor.Term1)))
               {
                  found = true;
                  ownFactor.SetCoefficient(ownFactor.Coefficient + sfactor.Coefficient);
                  break;
               }
            }

            // A factor without a match becomes a new factor owned by this formula.
            if (!found)
            {
               // A copy, so that the component keeps its own coefficient.
               Factor.Add(new CorrelationFactor(this) { _term1 = sfactor.Term1, _term2 = sfactor.Term2, _coefficient = sfactor.Coefficient });
            }
         }
      }
   }

   /// <summary>
   /// Maps named inputs and outputs onto index positions and evaluates the correlations against one
   /// shared data buffer, caching each derived value until new input data arrives.
   /// </summary>
   public class CorrelationFormulaSet
   {
      #region Fields (12) 

      /// <summary>
      /// Layout is inputs, then lump totals, then outputs. For example, 3 inputs, 1 lump and 2
      /// outputs give a length of 6, with the lump at 3 and the outputs at 4 and 5. NaN in the lump
      /// or output part means the value has not been computed yet.
      /// </summary>
      private double[] _data;

      private List<bool> _isIgnored;

      private List<bool> _isInLump;

      private List<bool> _isPresent;

      private List<double> _maximum;

      /// <summary>
      /// Composition outputs whose correlation coefficient falls below this value are scaled during
      /// normalisation even when they are not flagged normalisable.
      /// </summary>
      private double _r2limit = 0.995;

      /// <summary>
      /// Read by ArithValue for OUTPUT_ and OUTLET_ names. SetData does not reset it.
      /// </summary>
      private double[] _simulatedOutputs;

      private List<CorrelationFormula> _correlations;

      /// <summary>
      /// One slot per input. A slot stays null unless an equation was given for that input.
      /// </summary>
      private List<Arithmetic> _equations;

      private List<string> _inputs;

      private List<CorrelationFormulaLump> _lumps;

      private List<double> _minimum;

      private List<string> _outputs;

      #endregion Fields 

      #region Constructors (2) 

      /// <summary>
      /// Keeps the caller's lists by reference. Both must be non-null, because Init reads their
      /// counts.
      /// </summary>
      public CorrelationFormulaSet(List<string> inputs, List<string> outputs)
      {
         Init(inputs, outputs);
      }

      /// <summary>
      /// Both name lists include the names of nested lump elements, so lumped members get index
      /// slots of their own.
      /// </summary>
      public CorrelationFormulaSet(XPathNavigator correlationData)
      {
         List<string> outputs = GetCorrelationSetParameters(correlationData,
                                                            @"/regression/correlations/correlation");
         List<string> inputs = GetCorrelationSetParameters(correlationData,
                                                           @"/regression/inputs/input");
         // CONSTANT goes in at index 0, so every input read from the XML sits one position later,
         // and SetData arrays must include a value for it.
         if (inputs != null)
            inputs.Insert(0, "CONSTANT");

         Init(inputs, outputs);

         // Fills ranges, presence flags, lumps, equations and correlations from the same document.
         ReadRegressionSet(correlationData, true);
      }

      #endregion Constructors 

      #region Properties (9) 

      public List<CorrelationFormulaLump> Lumps
      {
          get { return _lumps; }
      }

      public List<Arithmetic> Equations
      {
         get { return _equations; }
      }

      public List<string> Inputs
      {
         get { return _inputs; }
      }

      public List<double> Minimum
      {
         get { return _minimum; }
      }

      public List<double> Maximum
      {
         get { return _maximum; }
      }

      public List<string> Outputs
      {
         get { return _outputs; }
      }

      public List<bool> IsPresent
      {
         get { return _isPresent; }
      }

      public List<bool> IsIgnored
      {
         get { return _isIgnored; }
      }

      public List<bool> IsInLump
      {
         get { return _isInLump; }
      }
      #endregion Properties 

      #region Methods (19) 

      // Public Methods (15) 

      public bool IsUsed(int index)
      {
          // True only for inputs that ReadRegressionSet found in the document.
          return _isPresent[index];
      }

      public void SetData(double[] data)
      {
         // Resizes the buffer first so that it matches the current lump count before any input is
         // written.
         EnsureData();

         // The length must equal the input count exactly, including the CONSTANT slot when the set
         // was built from XML.
         if ((data == null) || (data.Length != _inputs.Count))
            throw new ArgumentException(Properties.Resources.InvalidDataLength, "data");

         for (int i = 0; i < _inputs.Count; i++)
            _data[i] = data[i];

         // Resets the lump and output caches so they are recomputed from the new inputs.
         ClearOutputData();
      }

      public void SetData(List<double> data)
      {
         EnsureData();

         if ((data == null) || (data.Count != _inputs.Count))
            throw new ArgumentException(Properties.Resources.InvalidDataLength, "data");

         for (int i = 0; i < _inputs.Count; i++)
             _data[i] = data[i];

         ClearOutputData();
      }

      public void SetSimulatedOutputData(double[] data)
      {
         // Keeps the caller's array by reference, so later changes to it are seen by equations.
         // Cached outputs are not cleared.
         _simulatedOutputs = data;
      }

      public void SetSimulatedOutputData(List<double> data)
      {
         // Unlike the array overload, this takes a copy of the list.
         _simulatedOutputs = data == null ? null : data.ToArray();
      }

      public void ReadRegressionSet(XPathNavigator specification, bool includeEquations)
      {
         // First pass: per-input ranges, flags, equations and lumps. Second pass: one correlation
         // per known output.
         XPathNodeIterator inputNode = specification.Select(@"/regression/inputs/input");
         XPathNavigator	iterator;

         while (inputNode.MoveNext())
         {
            iterator      = inputNode.Current;
            string input  = iterator.GetAttribute(@"name", String.Empty);

            int? idx = GetInputNameIndex(input);
            // Range and flag updates are skipped for names that are not in the input list.
            // Equations and lumps are still looked at for such names.
            if (idx.HasValue && idx >= 0)
            {
               _minimum[idx.Value] = XmlConvert.ToDouble(iterator.GetAttribute(@"minimum", string.Empty));
               _maximum[idx.Value] = XmlConvert.ToDouble(iterator.GetAttribute(@"maximum", string.Empty));
               _isPresent[idx.Value] = true;
               // Compares case-insensitively with "true", so "True" counts as ignored but "1" does
               // not. A missing attribute reads as an empty string and gives false.
               _isIgnored[idx.Value] = string.Compare(iterator.GetAttribute(@"ignored", string.Empty),
                                                      XmlConvert.ToString(true),
                                                      StringComparison.OrdinalIgnoreCase) == 0;
            }

            if (includeEquations)
            {
                string equation = iterator.GetAttribute(@"equation", string.Empty);
                if (!string.IsNullOrEmpty(equation))
                    SetFormula(input, equation);
            }

            XPathNodeIterator lumpNodes = iterator.Select("lump");
            // A lump is created only on its first recognised member, so an input whose lump
            // children are all unknown adds no lump.
            if (lumpNodes != null && lumpNodes.Count > 0)
            {
                CorrelationFormulaLump lump = null;
                while (lumpNodes.MoveNext())
                {
                    string         lumped    = lumpNodes.Current.GetAttribute(@"name", String.Empty);
                    int?           lumpedIdx = GetInputNameIndex(lumped);
                    if (lumpedIdx != null && lumpedIdx.Value >= 0)
                    {
                        if (lump == null)
                        {
                           lump = new CorrelationFormulaLump(input);
                           _lumps.Add(lump);
                        }

                        // Indices, Minimum and Maximum are appended together, so the three lump
                        // lists stay parallel.
                        lump.Indices.Add(lumpedIdx.Value);
                        // The assignment writes the member's bound into the set's own range list,
                        // and the same value is appended to the lump.
                        lump.Minimum.Add(_minimum[lumpedIdx.Value]
                           = XmlConvert.ToDouble(lumpNodes.Current.GetAttribute(@"minimum", String.Empty)));
                        lump.Maximum.Add(_maximum[lumpedIdx.Value]
                           = XmlConvert.ToDouble(lumpNodes.Current.GetAttribute(@"maximum", String.Empty)));
                        // Marks the member so that callers can tell it is covered by a lump.
                        _isInLump[lumpedIdx.Value] = true;
                     }
                }
            }
         }

         inputNode = specification.Select(@"/regression/correlations/correlation");
         while (inputNode.MoveNext())
         {
            iterator = inputNode.Current;

            string name = iterator.GetAttribute(@"name", String.Empty);
            int    idx  = GetOutputNameIndex(name);

            // Correlations with unknown names are skipped. A later element with the same name
            // replaces an earlier one.
            if (idx >= 0)
            {
               CorrelationFormula corr = new CorrelationFormula(this, idx, iterator, double.NaN, double.NaN);
               _correlations[idx] = corr;
            }
         }

         // Lumps may have been added above. The buffer is reallocated when its size no longer
         // matches, and that loses any input values already set.
         EnsureData();
      }

      public void SetFormula(string input, string equation)
      {
         int? idx = GetInputNameIndex(input);

         if (idx.HasValue && idx >= 0)
         {
            // Replaces any previous equation for the input. The callbacks make variable names in
            // the equation resolve against this set's inputs and simulated outputs.
            _equations[idx.Value] = new Arithmetic();
            _equations[idx.Value].Equation  =  equation;
            _equations[idx.Value].OnCheck   =  ArithCheck;
            _equations[idx.Value].OnValue   =  ArithValue;
         }
      }
      
      public int GetOutputNameIndex(string name)
      {
         // Matching ignores case in the invariant culture, and the first match wins. Returns -1
         // when nothing matches, whereas GetInputNameIndex returns null.
         for (int i = 0; i < _outputs.Count; ++i)
            if (string.Compare(_outputs[i], name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
               return i;

         return -1;
      }

      public int? GetInputNameIndex(string name)
      {
         for (int i = 0; i < _inputs.Count; i++)
            if (string.Compare(_inputs[i], name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
               return i;

         return null;
      }

      public CorrelationFormula Correlation(string output)
      {
         // An unknown name becomes index -1, and the list indexer then throws
         // ArgumentOutOfRangeException.
         return Correlation(GetOutputNameIndex(output));   
      }

      public CorrelationFormula Correlation(int index)
      {
         return _correlations[index];
      }

      public void SetCorrelation(CustomCorrelationFormula correlation)
      {
         // Stores the formula at its own OutputIndex and clears the cached outputs so the next
         // read evaluates the new formula.
         _correlations[correlation.OutputIndex] = correlation;
         ClearOutputData();
      }

      public void ClearCorrelation(int index)
      {
         // Cached data is left alone here. NormalisedValues reports NaN for a null correlation
         // whatever is cached.
         _correlations[index] = null;
      }

      public double InputData(int index)
      {
         return _data[index];
      }

      /// <summary>
      /// Calculates lumped input value
      /// </summary>
      /// <param name="index"></param>
      /// <returns></returns>
      public double LumpData(int index)
      {
         // Lump totals sit directly after the inputs.
         double v = _data[_inputs.Count + index];
         // Equals treats NaN as equal to NaN, unlike the == operator, so this detects an empty
         // cache.
         if (v.Equals(double.NaN))
         {
            v = 0.0;
            // Sums the member inputs and caches the total. Members at indices 2 and 5 holding 1.5
            // and 2.5 give 4.0.
            foreach (int z in _lumps[index].Indices)
               v += _data[z];
            _data[_inputs.Count + index] = v;
         }
         return v;
      }

      public bool IsCalculated(int index)
      {
         return !double.IsNaN(_data[_inputs.Count + _lumps.Count + index]);
      }

      public double RawOutputData(int index)
      {
         double v = _data[_inputs.Count + _lumps.Count + index];
         // Evaluates only when nothing is cached and a correlation exists. With no correlation,
         // the cached value or NaN is returned.
         if (v.Equals(double.NaN) && _correlations[index] != null)
         {
             v = _correlations[index].RawValue();
             // A NaN result is not cached. The exception message names the output and includes the
             // formula's own account of the problem.
             if (double.IsNaN(v))
                 throw new ArithmeticException(String.Format(CultureInfo.CurrentCulture,
                                                             Properties.Resources.UnableToEvaluateCorrelation,
                                                             _outputs[index], _correlations[index].RawValueProblems()));
            _data[_inputs.Count + _lumps.Count + index] = v;
         }
         return v;
      }

      public double OutputData(int index)
      {
         // Log-domain correlations produce the logarithm, so it is exponentiated: a raw value of
         // 2.0 gives about 7.389. The correlation at the index must not be null, which
         // NormalisedValues checks first.
         if (Correlation(index).IsLogDomain)
            return Math.Exp(RawOutputData(index));
         else
            return RawOutputData(index);
      }

      /// <summary>
      /// Normalises the current values
      /// </summary>
      /// <returns></returns>
      public double[] NormalisedValues()
      {
          double sum;
          return NormalisedValues(out sum);
      }

      public double[] NormalisedValues(out double sum)
      {
          double error;
          return NormalisedValues(out sum, out error);
      }

      /// <param name="error">Sum of the outputs not within correlation error</param>
      /// <summary>
      /// Calculates the value of all the properties and normalises those that need it
      /// </summary>
      /// <param name="sum">Total of normalisable properties</param>
      /// <returns>Correlation values. NaN represent uncorrelated input values.</returns>
      public double[] NormalisedValues(out double sum, out double error)
      {
         // Works in two passes. The first evaluates every correlated output and totals the
         // composition outputs. The second scales the adjustable ones so that the composition
         // total becomes 100.
         double[] normalised = new double[_outputs.Count];

         double runningTotal = 0.0;
         double errorSum = 0.0;
         for (int i = 0; i < normalised.Length; i++)
         {
            CorrelationFormula   c = _correlations[i];
            if (c == null)
               normalised[i] = double.NaN;
            else
            {
               double            v = OutputData(i);
               normalised[i] = v;

               // runningTotal sums all composition outputs. errorSum sums only the adjustable
               // ones: those that are normalisable or have a coefficient below the limit.
               if (c.IsComposition)
               {
                  runningTotal += v;
                  if (c.IsNormalisable || c.CorrelationCoefficient < _r2limit)
                     errorSum     += v;
               }
            }
         }

         // Both totals are reported before scaling.
         sum     = runningTotal;
         error   = errorSum;
         for (int i = 0; i < normalised.Length; i++)
         {
            CorrelationFormula   c = _correlations[i];
            if (c != null && c.IsComposition)
            {
               // Scaling by 1 − (total − 100)/errorSum makes the adjustable outputs absorb the
               // whole excess. With fixed A = 60 and adjustable B = 30 and C = 20, the total is
               // 110, errorSum is 50 and the factor is 0.8, so B becomes 24, C becomes 16 and the
               // sum is 100. When nothing is adjustable, nothing is scaled.
               if (c.IsNormalisable || c.CorrelationCoefficient < _r2limit)
                  normalised[i] *= 1.0 - (runningTotal - 100.0) / errorSum;
            }
         }

         return normalised;
      }
      // Private Methods (4) 

      private bool ArithCheck(object callData, string name, int noParam, out object valueData)
      {
         // Expected names INPUT_XX and INLET_XX for inputs
         //             OUTPUT_XX and OUTLET_XX for outputs
         //
         name = name.ToUpperInvariant();
         // Name matching is case-insensitive because both sides are upper-cased. Inputs are
         // checked before outputs.
         for (int i = 0; i < _inputs.Count; i++)
         {
            if (name == "INPUT_"+_inputs[i].ToUpperInvariant() || name == "INLET_"+_inputs[i].ToUpperInvariant())
            {
               valueData = i;
               return true;
            }
         }

         for (int i = 0; i < _outputs.Count; i++)
         {
            if (name == "OUTPUT_"+_outputs[i].ToUpperInvariant() || name == "OUTLET_"+_outputs[i].ToUpperInvariant())
            {
               // Output tokens are offset by 10000 so ArithValue can tell them apart from input
               // indices.
               valueData = 10000+i;
               return true;
            }
         }

         valueData = null;
         return false;
      }

      private static List<string> GetCorrelationSetParameters(XPathNavigator correlationData, string xpathExpr)
      {
         // Collects the name of each matched element, followed by the names of its lump children,
         // in document order. Input A with lumps B and C gives [A, B, C]. A missing name attribute
         // gives an empty string.
         List<string> ret = new List<string>();
         XPathNodeIterator regressionNode = correlationData.Select(xpathExpr);
         while (regressionNode.MoveNext())
         {
            XPathNavigator iterator = regressionNode.Current;
            string name = iterator.GetAttribute("name", "");
            ret.Add(name);
            XPathNodeIterator nodes = iterator.Select("lump");
            if (nodes != null && nodes.Count > 0)
            {
               while (nodes.MoveNext())
                  ret.Add(nodes.Current.GetAttribute("name", ""));
            }
         }
         return ret;
      }

      private void EnsureData()
      {
         // Reallocates only when the size no longer fits the inputs, lumps and outputs. A new
         // buffer has zero inputs and NaN everywhere else.
         if (_data == null || _data.Length != (_inputs.Count + _lumps.Count + _outputs.Count))
         {
            _data = new double[_inputs.Count + _lumps.Count + _outputs.Count];
            ClearOutputData();
         }
      }

      private void ClearOutputData()
      {
         // Starts after the inputs, so this covers both lump totals and outputs.
         for (int i = _inputs.Count; i < _data.Length; i++)
            _data[i] = double.NaN;
      }

      private void Init(List<string> inputs, List<string> outputs)
      {
         _inputs = inputs;
         _outputs = outputs;

         // The per-input lists start fully open (MinValue to MaxValue), absent, not ignored, not
         // lumped and without equations. _data stays null until EnsureData runs from SetData or
         // ReadRegressionSet.
         _minimum  = new List<double>(_inputs.Count);
         _maximum  = new List<double>(_inputs.Count);
         _isPresent=	new List<bool>(_inputs.Count);
         _isIgnored=	new List<bool>(_inputs.Count);
         _isInLump =    new List<bool>(_inputs.Count);
         _correlations = new List<CorrelationFormula>(_outputs.Count);
         _equations = new List<Arithmetic>(_inputs.Count);
         _lumps = new List<CorrelationFormulaLump>();

         for (int i = 0; i < _inputs.Count; i++)
         {
            _minimum.Add(double.MinValue);
            _maximum.Add(double.MaxValue);
            _isPresent.Add(false);
            _isIgnored.Add(false);
            _isInLump.Add(false);
            _equations.Add(null);
         }
         // One null slot per output, so that later assignments by index succeed.
         for (int i = 0; i < _outputs.Count; i++)
            _correlations.Add(null);
      }

      private bool ArithValue(object callData, object valueData, object[] parameters, out object value)
      {
         // Tokens below 10000 index the input part of the data buffer directly. Higher tokens
         // index the simulated outputs after the offset is removed.
         int v = (int)valueData;
         if (v < 10000)
         {
            // v is now guaranteed to be in range
            //
            value = _data[v];
            return true;
         }

         // Without simulated outputs, an output name cannot be valued, and the evaluation reports
         // failure.
         if (_simulatedOutputs == null)
         {
            value = null;
            return false;
         }

         // v is now guaranteed to be in range
         //
         value = _simulatedOutputs[v - 10000];
         return true;
      }

      #endregion Methods 
   }

   /// <summary>
   /// Groups several input indices whose values are summed into one lumped input, with each
   /// member's bounds kept in parallel lists.
   /// </summary>
   public class CorrelationFormulaLump
   {
      #region Fields (4) 

      private List<int>     _index;
      private List<double>  _maximum;
      private List<double>  _minimum;
      private string        _name;

      #endregion Fields 

      #region Constructors (1) 

      public CorrelationFormulaLump(string name)
      {
         _name    = name;
         _index   = new List<int>();
         _minimum = new List<double>();
         _maximum = new List<double>();
      }

      #endregion Constructors 

      #region Properties (5) 

      public string Name
      {
         get { return _name; }
      }

      public List<int> Indices
      {
         get { return _index; }
      }

      public List<double> Minimum
      {
         get { return _minimum; }
      }

      public List<double> Maximum
      {
         get { return _maximum; }
      }

      /// <summary>
      /// The sum of the members' minima. Members with minima 1 and 2 give 3, and an empty lump
      /// gives 0.
      /// </summary>
      public double LumpMinimum
      {
         get 
         { 
            double     z = 0;
            foreach (double v in Minimum) 
               z += v;
            return z;
         }
      }

      public double LumpMaximum
      {
         get
         {
            double z = 0;
            foreach (double v in Maximum)
               z += v;
            return z;
         }
      }
      #endregion Properties 
   }

   /// <summary>
   /// Information about the furnace simulation runs
   /// </summary>
   public class FurnaceSimulationInfo
   {
      #region Member Data

      // Attributes from Model.xsd
      private string _furnaceType;
      private string _feedstockType;
      private string _feedstock;
      private string _runBy;
      private string _runOn;
      private DateTime _runTime;
      private string _case;

      // Additional data
      private bool _enabled;
      private double _weight;
      private int _id;
      #endregion

      #region Properties

      public string FeedstockType
      {
         get { return _feedstockType; }
      }

      public string Feedstock
      {
         get { return _feedstock; }
      }

      public bool Enabled
      {
         get { return _enabled; }
         set { _enabled = value; }
      }

      public double Weight
      {
         get { return _weight; }
         set { _weight = value; }
      }

      public int Id
      {
         get { return _id; }
         set { _id = value; }
      }

      public string Case
      {
         get { return _case; }
         set { _case = value; }
      }
      #endregion

      #region Constructor
      /// <summary>
      /// Constructor, reads the run attributes from the given node
      /// </summary>
      /// <param name="node"></param>
      public FurnaceSimulationInfo(XPathNavigator node)
      {
          // A null node leaves every field at its default. That includes Enabled false and Weight
          // 0, unlike the other constructors.
          if (node == null)
              return;

          _furnaceType   = node.GetAttribute("furnaceType", "");
          _feedstockType = node.GetAttribute("feedstockType", "");
          _feedstock     = node.GetAttribute("feedstockName", "");
          // DateTime.Parse throws a FormatException when runTime is missing or not a date, so
          // every node needs one.
          _runTime       = DateTime.Parse(node.GetAttribute("runTime", ""), System.Globalization.CultureInfo.InvariantCulture);
          _runOn         = node.GetAttribute("runOn", "");
          _runBy         = node.GetAttribute("runBy", "");

          // Accepts any invariant-culture number style. A missing or unparsable weight becomes
          // 1.0.
          if (!double.TryParse(node.GetAttribute("weight", ""), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _weight))
              _weight = 1.0;

          _enabled = true;
      }

      public FurnaceSimulationInfo(FurnaceSimulationInfo copy)
      {
          // A null source leaves every field at its default.
          if (copy != null)
          {
             _case           = copy._case;
             _feedstock      = copy._feedstock;
             _feedstockType  = copy._feedstockType;
             _furnaceType    = copy._furnaceType;
             _runBy          = copy._runBy;
             _runOn          = copy._runOn;
             _runTime        = copy._runTime;
             _enabled        = copy._enabled;
             _weight         = copy._weight;
             _id             = copy._id;
          }
      }

      /// <summary>
      /// Case and Id keep their defaults. The run starts enabled with weight 1.0.
      /// </summary>
      public FurnaceSimulationInfo(string feedstock, string feedstockType, string furnaceType, string runBy, string runOn, DateTime runTime)
      {
         this._feedstock     = feedstock;
         this._feedstockType = feedstockType;
         this._furnaceType   = furnaceType;
         this._runBy         = runBy;
         this._runOn         = runOn;
         this._runTime       = runTime;
         _enabled            = true;
         _weight             = 1.0;
      }
      #endregion

      #region Overrides

      public override string ToString()
      {
         return String.Format("{0} : {1} : {2} : {3}", _furnaceType, _feedstockType, _feedstock, _case);
      }
      #endregion

      #region Utilities

      public string Item(int index)
      {
         // The indices follow the field order used by ToString: 0 furnace type, 1 feedstock type,
         // 2 feedstock, 3 case. Any other index gives an empty string.
         switch (index)
         {
            case 0:
               return _furnaceType;
            case 1:
               return _feedstockType;
            case 2:
               return _feedstock;
            case 3:
               return _case;
            default:
               return string.Empty;
         }
      }
      #endregion
   }

   /// <summary>
   /// Used by correlation building to store attributes for incoming and outgoing
   /// variables
   /// </summary>
   public class VariableBuildInfo : VariableInfo
   {
      #region Fields (5) 

      /// <summary>
      /// Holds references that are matched with List.Contains. VariableInfo does not override
      /// Equals, so only the same instance matches.
      /// </summary>
      private List<VariableInfo> _incompatible;

      /// <summary>
      /// Stays null until AddLumpWith is first called.
      /// </summary>
      private List<VariableBuildInfo> _lumped;

      private bool _priority;

      private int _sequence;
      private bool _logDomain;
      private double _scale;
      #endregion Fields 

      #region Constructors (4) 

      public VariableBuildInfo()
         : base()
      {
      }

      public VariableBuildInfo(string title, VariableType type)
         : base(title, type)
      {
      }

      public VariableBuildInfo(string title, VariableType type, FittingType fittingType)
         : base(title, type, fittingType)
      {
      }
      public VariableBuildInfo(VariableBuildInfo copy)
         : base(copy)
      {
         // The incompatible list is copied into a new list, but the entries are the same
         // instances. Lumped components are not copied, so the copy has none.
         _incompatible = copy._incompatible == null ? null : new List<VariableInfo>(copy._incompatible);
         _priority = copy._priority;
         _sequence = copy._sequence;
         _logDomain = copy._logDomain;
         _scale = copy._scale;
      }
      #endregion Constructors 

      #region Properties (5) 

      public bool IsLogDomain
      {
         get { return _logDomain; }
         set { _logDomain = value; }
      }

      public bool IsPriority
      {
         get { return _priority; }
         set { _priority = value; }
      }

      public double Scale
      {
         get { return _scale; }
         set { _scale = value; }
      }

      public int Sequence
      {
         get { return _sequence; }
         set { _sequence = value; }
      }

      public List<VariableBuildInfo> Lumped
      {
         get { return _lumped; }
      }

      #endregion Properties 

      #region Methods (3) 

      // Public Methods (3) 

      public void AddLumpWith(VariableBuildInfo otherComponent)
      {
         // The first call records a copy of this variable, taken before any lump list exists, and
         // then the other component. A.AddLumpWith(B) followed by A.AddLumpWith(C) gives [copy of
         // A, B, C]. Later changes to A do not reach that copy.
         if (_lumped == null)
         {
            _lumped = new List<VariableBuildInfo>();
            _lumped.Add(new VariableBuildInfo(this)); // Add the child
         }
         _lumped.Add(otherComponent); // Add the extra child
      }

      /// <summary>
      /// Compare if variable is *not* in the list if compatible characteristics
      /// </summary>
      /// <param name="compare"></param>
      /// <returns></returns>
      public bool IsIncompatible(VariableInfo compare)
      {
         // Null when nothing has been marked incompatible, so the answer is false.
         if (_incompatible == null)
            return false;

         if (_incompatible.Contains(compare))
            return true;

         return false;
      }

      public void AddIncompatible(VariableBuildInfo info)
      {
         if (info == null) // Many ways my design could make this test pointless and pedantic, only way is to check for it.
            return;

         if (_incompatible == null)
            _incompatible = new List<VariableInfo>();

         // Links both ways. A.AddIncompatible(B) adds B to A and calls B.AddIncompatible(A), which
         // adds A to B and calls A.AddIncompatible(B). That call finds B already present and
         // stops.
         if (!_incompatible.Contains(info))
         {
            _incompatible.Add(info); 
            info.AddIncompatible(this);
         }
      }

      #endregion Methods 
   }
}
