/*
 * Provides the single-variable transforms that can be applied to a value before it is multiplied
 * into a correlation factor. Each subclass overrides Value to compute its transform, overrides
 * Render to append it to formula text, and exposes its name as Id. The static constructor creates
 * one shared instance of each. GetFunction looks one up by that name, ignoring case, and returns
 * null when the name is empty or unknown. CorrelationTerm treats a null modifier as equal to the
 * plain value transform.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// Base class for corrlation equations
    /// </summary>
    public abstract class CorrelationFunction
    {
        #region Private Instance Data

        private string _modifier;
        /// <summary>
        /// The plain value transform passes null here; every other transform passes its Id.
        /// </summary>
        private string _xml;
        /// <summary>
        /// One shared instance per transform, filled once by the static constructor, so every
        /// caller of GetFunction gets the same objects.
        /// </summary>
        private static List<CorrelationFunction> _available;

        #endregion // Private Instance Data

        #region Constructors

        protected CorrelationFunction(string modifier, string xml)
        {
            _modifier = modifier;
            _xml = xml;
        }

        static CorrelationFunction()
        {
            _available = new List<CorrelationFunction>();
            _available.Add(new CorrelationFunctionValue());
            _available.Add(new CorrelationFunctionArrhenius());
            _available.Add(new CorrelationFunctionCube());
            _available.Add(new CorrelationFunctionInverse());
            _available.Add(new CorrelationFunctionInverse1());
            _available.Add(new CorrelationFunctionInverse2());
            _available.Add(new CorrelationFunctionInverse3());
            _available.Add(new CorrelationFunctionLn());
            _available.Add(new CorrelationFunctionLn1());
            _available.Add(new CorrelationFunctionRoot());
            _available.Add(new CorrelationFunctionSquare());
        }

        /// <summary>
        /// Find a fuction from its name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static CorrelationFunction GetFunction(string name)
        {
            // A null or empty name returns null, which CorrelationTerm treats as no transform.
            if (!string.IsNullOrEmpty(name))
            {
                foreach (CorrelationFunction item in _available)
                {
                    // Matching is case-insensitive under the invariant culture, so "SQRT" finds
                    // the sqrt transform; the first match in list order wins.
                    if (string.Compare(item.Modifier, name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        #endregion // Constructors

        #region Properties

        public string Modifier { get { return _modifier; } }
        public string Xml { get { return _xml; } }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Returns a nice string representation of this output where x is a variable
        /// representing the construction of the variable's name, eg "value*x^2"
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual string Render(string name)
        {
            // Rendered text starts with an operator so it can follow a coefficient directly; the
            // default multiplies by the plain name, matching the identity Value below.
            return "*" + name;
        }

        public virtual double Value(double x)
        {
            return x;
        }

        #endregion // Methods
    }

    public class CorrelationFunctionValue : CorrelationFunction
    {
        /// <summary>
        /// Passes null as Xml, unlike every other transform.
        /// </summary>
        public CorrelationFunctionValue() : base(Id, null) { }

        public override double Value(double x)
        {
            return x;
        }

        public override string Render(string name)
        {
            return "*" + name;
        }

        /// <summary>
        /// CorrelationTerm substitutes this Id for a null modifier when comparing and hashing
        /// terms.
        /// </summary>
        public static string Id { get { return "value"; } }
    }

    public class CorrelationFunctionInverse : CorrelationFunction
    {
        public CorrelationFunctionInverse() : base(Id, Id) { }

        public override double Value(double x)
        {
            // An x of 0 gives positive infinity under floating-point division rather than an
            // exception.
            return 1 / x;
        }

        public override string Render(string name)
        {
            return "/" + name;
        }

        public static string Id { get { return "inv"; } }

    }

    /// <summary>
    /// Nonlinearities such as these, due to rounding give silly results.
    /// </summary>
    public class CorrelationFunctionInverse1 : CorrelationFunction
    {
        public CorrelationFunctionInverse1() : base(Id, Id) { }

        public override double Value(double x)
        {
            // The offset keeps an x of 0 finite: 1/0.001 = 1000. An x of -0.001 still divides by
            // zero.
            return 1 / (.001 + x);
        }

        public override string Render(string name)
        {
            // The rendered constant matches the offset in Value, so the printed formula evaluates
            // the same.
            return "/(0.001+" + name + ")";
        }

        public static string Id { get { return "inv1"; } }

    }

    public class CorrelationFunctionInverse2 : CorrelationFunction
    {
        public CorrelationFunctionInverse2() : base(Id, Id) { }

        public override double Value(double x)
        {
            // The sign is lost: an x of -2 gives 0.25, the same as 2.
            return 1 / (x * x);
        }

        public override string Render(string name)
        {
            return "/" + name + "^2";
        }

        public static string Id { get { return "inv2"; } }

    }

    public class CorrelationFunctionInverse3 : CorrelationFunction
    {
        public CorrelationFunctionInverse3() : base(Id, Id) { }

        public override double Value(double x)
        {
            // The sign is kept: an x of -2 gives -0.125.
            return 1 / (x * x * x);
        }

        public override string Render(string name)
        {
            return "/" + name + "^3";
        }

        public static string Id { get { return "inv3"; } }

    }

    public class CorrelationFunctionSquare : CorrelationFunction
    {
        public CorrelationFunctionSquare() : base(Id, Id) { }

        public override double Value(double x)
        {
            // The sign is lost: -3 and 3 both give 9.
            return x * x;
        }

        public override string Render(string name)
        {
            return "*" + name + "^2";
        }

        public static string Id { get { return "sqr"; } }

    }

    public class CorrelationFunctionCube : CorrelationFunction
    {
        public CorrelationFunctionCube() : base(Id, Id) { }

        public override double Value(double x)
        {
            // The sign is kept: an x of -2 gives -8.
            return x * x * x;
        }

        public override string Render(string name)
        {
            return "*" + name + "^3";
        }

        public static string Id { get { return "cube"; } }

    }

    public class CorrelationFunctionRoot : CorrelationFunction
    {
        public CorrelationFunctionRoot() : base(Id, Id) { }

        public override double Value(double x)
        {
            // A negative x gives NaN.
            return Math.Sqrt(x);
        }

        public override string Render(string name)
        {
            return "*sqrt(" + name + ")";
        }

        public static string Id { get { return "sqrt"; } }

    }

    public class CorrelationFunctionLn : CorrelationFunction
    {
        public CorrelationFunctionLn() : base(Id, Id) { }

        public override double Value(double x)
        {
            // An x of 0 gives negative infinity, and a negative x gives NaN.
            return Math.Log(x);
        }

        public override string Render(string name)
        {
            return "*log(" + name + ")";
        }

        public static string Id { get { return "log"; } }

    }

    public class CorrelationFunctionLn1 : CorrelationFunction
    {
        public CorrelationFunctionLn1() : base(Id, Id) { }

        public override double Value(double x)
        {
            // Shifted by one, so an x of 0 gives 0 and an x of -1 gives negative infinity.
            return Math.Log(1 + x);
        }

        public override string Render(string name)
        {
            return "*log(1+" + name + ")";
        }

        public static string Id { get { return "log1"; } }

    }

    public class CorrelationFunctionArrhenius : CorrelationFunction
    {
        public CorrelationFunctionArrhenius() : base(Id, Id) { }

        public override double Value(double x)
        {
            // Example: an x of 1000 gives 1e9*exp(-20), about 2.06, and an x of 2000 gives
            // 1e9*exp(-10), about 45400. An x of 0 gives 0, because -20000/0 is negative infinity.
            return 1e9*Math.Exp(-20000/x);
        }

        public override string Render(string name)
        {
            // The rendered text repeats the constants of Value, so the printed formula evaluates
            // the same.
            return "*1e9*exp(-20000/" + name + ")";
        }

        public static string Id { get { return "arr"; } }

    }
}
