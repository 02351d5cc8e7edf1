// Stand-in for the maker's common library (BelneLia.Common.Library), which is not to be had:
// the expression evaluator (parsing handed on to NCalc), string and support helpers, the
// progress bar control and a parallel loop, with only the members this library calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using NCalc;

namespace BelneLia.Common.Library
{
    /// <summary>
    /// Resolves a name in an equation; numberParameters is 0 for a plain name.
    /// </summary>
    public delegate bool ArithmeticCheck(object callbackData, string name, int numberParameters, out object checkData);

    /// <summary>
    /// Gives the value of a name that ArithmeticCheck resolved.
    /// </summary>
    public delegate bool ArithmeticValue(object callbackData, object checkData, object[] parameters, out object result);

    /// <summary>
    /// An expression whose names are resolved through OnCheck and valued through OnValue.
    /// </summary>
    public class Arithmetic
    {
        private string _equation;
        private Expression _expression;
        private Dictionary<string, object> _names;

        public string Equation
        {
            get { return _equation; }
            set { _equation = value; _expression = null; }
        }

        public object CallbackData { get; set; }
        public ArithmeticCheck OnCheck { get; set; }
        public ArithmeticValue OnValue { get; set; }

        /// <summary>
        /// Parses the equation and resolves each name; throws on a syntax error or an unknown name.
        /// </summary>
        public void Compile()
        {
            Expression expression = new Expression(_equation, ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
            if (expression.HasErrors())
            {
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Invalid equation \"{0}\": {1}", _equation, expression.Error.Message));
            }
            Dictionary<string, object> names = new Dictionary<string, object>();
            foreach (string name in expression.GetParameterNames())
            {
                object checkData;
                if (OnCheck == null || !OnCheck(CallbackData, name, 0, out checkData))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Unknown name \"{0}\" in equation \"{1}\"", name, _equation));
                }
                names[name] = checkData;
            }
            expression.EvaluateParameter += (name, args) =>
            {
                object result;
                if (OnValue == null || !OnValue(CallbackData, _names[name], new object[0], out result))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "No value for \"{0}\" in equation \"{1}\"", name, _equation));
                }
                args.Result = result;
            };
            _names = names;
            _expression = expression;
        }

        /// <summary>
        /// Evaluates the equation, compiling it first if needed; throws on what it can't evaluate.
        /// </summary>
        public double Value
        {
            get
            {
                if (_expression == null)
                {
                    Compile();
                }
                return Convert.ToDouble(_expression.Evaluate(), CultureInfo.InvariantCulture);
            }
        }
    }

    public static class StringFunctions
    {
        /// <summary>
        /// Returns the text before the first comma and leaves the rest in text (empty when none).
        /// </summary>
        public static string Comma(ref string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            int index = text.IndexOf(',');
            string first;
            if (index < 0)
            {
                first = text;
                text = string.Empty;
            }
            else
            {
                first = text.Substring(0, index);
                text = text.Substring(index + 1);
            }
            return first.Trim();
        }
    }

    public static class Support
    {
        public static string Location(Assembly assembly)
        {
            return assembly.Location;
        }

        public static DialogResult MessageBoxShow(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }

    /// <summary>
    /// A progress bar drawn as a line of LineColour, with Prefix, the position and Suffix as text.
    /// </summary>
    public class ProgressBox : UserControl
    {
        private int _value;
        private int _upper = 100;
        private string _prefix = string.Empty;
        private string _suffix = string.Empty;
        private Color _lineColour = Color.Blue;

        public ProgressBox()
        {
            DoubleBuffered = true;
        }

        public string Prefix { get { return _prefix; } set { _prefix = value; Invalidate(); } }
        public string Suffix { get { return _suffix; } set { _suffix = value; Invalidate(); } }
        public Color LineColour { get { return _lineColour; } set { _lineColour = value; Invalidate(); } }
        public int Value { get { return _value; } set { _value = value; Invalidate(); } }
        public int Upper { get { return _upper; } set { _upper = value; Invalidate(); } }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle area = ClientRectangle;
            double fraction = _upper > 0 ? Math.Max(0.0, Math.Min(1.0, (double)_value / _upper)) : 0.0;
            using (Brush brush = new SolidBrush(_lineColour))
            {
                e.Graphics.FillRectangle(brush, area.Left, area.Top, (int)(area.Width * fraction), area.Height);
            }
            string text = string.Format(CultureInfo.CurrentCulture, "{0}{1} / {2} {3}", _prefix, _value, _upper, _suffix).Trim();
            TextRenderer.DrawText(e.Graphics, text, Font, area, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// A parallel loop whose body keeps a data context of its own on each thread.
    /// </summary>
    public static class Parallel<T>
    {
        public delegate void ForEachBody(ref object dataContext, T item);

        public static void ForEach(IEnumerable<T> list, ForEachBody body)
        {
            System.Threading.Tasks.Parallel.ForEach(list, () => (object)null, (item, state, dataContext) =>
            {
                body(ref dataContext, item);
                return dataContext;
            }, dataContext => { });
        }
    }
}
