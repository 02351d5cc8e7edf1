// Stand-in for the maker's process maths library (BelneLia.ProcessTools.Maths), which is not to
// be had: solvers of an N x N linear system (LU and SVD handed on to MathNet.Numerics), a
// weighted correlation and Powell's minimiser, with only the members this library calls.
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace BelneLia.ProcessTools.Maths
{
    /// <summary>
    /// Solves a * x = b for a square matrix a.
    /// </summary>
    public abstract class SolverNNbyN
    {
        /// <summary>
        /// Fills x with the solution; false when the system has no usable solution.
        /// </summary>
        public abstract bool Solve(double[,] a, double[] b, double[] x);

        protected static bool IsFinite(double[] x)
        {
            foreach (double value in x)
            {
                if (double.IsNaN(value) || double.IsInfinity(value))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Gauss-Jordan elimination with partial pivoting.
    /// </summary>
    public class GaussJordan1 : SolverNNbyN
    {
        public override bool Solve(double[,] a, double[] b, double[] x)
        {
            int n = b.Length;
            double[,] m = new double[n, n + 1];
            double largest = 0.0;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    m[i, j] = a[i, j];
                    largest = Math.Max(largest, Math.Abs(a[i, j]));
                }
                m[i, n] = b[i];
            }
            for (int column = 0; column < n; column++)
            {
                int pivot = column;
                for (int i = column + 1; i < n; i++)
                {
                    if (Math.Abs(m[i, column]) > Math.Abs(m[pivot, column]))
                    {
                        pivot = i;
                    }
                }
                if (Math.Abs(m[pivot, column]) <= 1e-14 * largest)
                {
                    return false;
                }
                for (int j = 0; j <= n; j++)
                {
                    double swap = m[column, j];
                    m[column, j] = m[pivot, j];
                    m[pivot, j] = swap;
                }
                double divisor = m[column, column];
                for (int j = 0; j <= n; j++)
                {
                    m[column, j] /= divisor;
                }
                for (int i = 0; i < n; i++)
                {
                    if (i != column && m[i, column] != 0.0)
                    {
                        double factor = m[i, column];
                        for (int j = 0; j <= n; j++)
                        {
                            m[i, j] -= factor * m[column, j];
                        }
                    }
                }
            }
            for (int i = 0; i < n; i++)
            {
                x[i] = m[i, n];
            }
            return IsFinite(x);
        }
    }

    /// <summary>
    /// LU decomposition, with RefineCount rounds of iterative refinement of the solution.
    /// </summary>
    public class LowerUpperDecomposition : SolverNNbyN
    {
        public int RefineCount { get; set; }

        public override bool Solve(double[,] a, double[] b, double[] x)
        {
            Matrix<double> matrix = Matrix<double>.Build.DenseOfArray(a);
            Vector<double> rhs = Vector<double>.Build.DenseOfArray(b);
            var lu = matrix.LU();
            if (lu.Determinant == 0.0)
            {
                return false;
            }
            Vector<double> solution = lu.Solve(rhs);
            for (int i = 0; i < RefineCount; i++)
            {
                solution += lu.Solve(rhs - matrix * solution);
            }
            for (int i = 0; i < x.Length; i++)
            {
                x[i] = solution[i];
            }
            return IsFinite(x);
        }
    }

    /// <summary>
    /// Least squares solution through the singular values, ignoring those below Tolerance times
    /// the largest.
    /// </summary>
    public class SingularValueDecomposition : SolverNNbyN
    {
        public double Tolerance { get; set; }

        public override bool Solve(double[,] a, double[] b, double[] x)
        {
            Matrix<double> matrix = Matrix<double>.Build.DenseOfArray(a);
            var svd = matrix.Svd(true);
            Vector<double> s = svd.S;
            double limit = Tolerance * s.AbsoluteMaximum();
            if (!(limit > 0.0))
            {
                return false;
            }
            Vector<double> projected = svd.U.TransposeThisAndMultiply(Vector<double>.Build.DenseOfArray(b));
            for (int i = 0; i < s.Count; i++)
            {
                projected[i] = s[i] > limit ? projected[i] / s[i] : 0.0;
            }
            Vector<double> solution = svd.VT.TransposeThisAndMultiply(projected);
            for (int i = 0; i < x.Length; i++)
            {
                x[i] = solution[i];
            }
            return IsFinite(x);
        }
    }

    /// <summary>
    /// Weighted correlation of pairs of values.
    /// </summary>
    public class Correlation
    {
        private double _weight;
        private double _meanX;
        private double _meanY;
        private double _xx;
        private double _yy;
        private double _xy;

        public void Add(double x, double y)
        {
            Add(x, y, 1.0);
        }

        public void Add(double x, double y, double weight)
        {
            if (weight <= 0.0)
            {
                return;
            }
            _weight += weight;
            double dx = x - _meanX;
            double dy = y - _meanY;
            _meanX += dx * weight / _weight;
            _meanY += dy * weight / _weight;
            _xx += weight * dx * (x - _meanX);
            _yy += weight * dy * (y - _meanY);
            _xy += weight * dx * (y - _meanY);
        }

        public void Clear()
        {
            _weight = _meanX = _meanY = _xx = _yy = _xy = 0.0;
        }

        /// <summary>
        /// The weighted r squared; 0 when either value does not vary.
        /// </summary>
        public double CorrelationCoefficient
        {
            get
            {
                if (_xx <= 0.0 || _yy <= 0.0)
                {
                    return 0.0;
                }
                return Math.Min(1.0, _xy * _xy / (_xx * _yy));
            }
        }

        public bool IsPositiveCorrelation { get { return _xy > 0.0; } }
    }

    /// <summary>
    /// The function of N variables that RootN minimises.
    /// </summary>
    public delegate double FunctionN(double[] x);

    /// <summary>
    /// Minimisation in N dimensions.
    /// </summary>
    public class RootN
    {
        private const double Golden = 1.618034;

        public double Tolerance { get; set; }
        public int IterationLimit { get; set; }

        /// <summary>
        /// Powell's method from x along the axes scaled by increments (a zero increment leaves its
        /// variable alone). Leaves the minimum in x and returns the function there, or NaN when
        /// the function can't be evaluated or the search does not converge within IterationLimit.
        /// </summary>
        public double Powell(FunctionN function, double[] x, double[] increments)
        {
            List<double[]> directions = new List<double[]>();
            for (int i = 0; i < x.Length; i++)
            {
                if (increments[i] != 0.0)
                {
                    double[] direction = new double[x.Length];
                    direction[i] = increments[i];
                    directions.Add(direction);
                }
            }
            double value = function(x);
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return double.NaN;
            }
            for (int iteration = 0; iteration < IterationLimit; iteration++)
            {
                double start = value;
                double[] origin = (double[])x.Clone();
                int biggest = 0;
                double biggestDecrease = 0.0;
                for (int d = 0; d < directions.Count; d++)
                {
                    double before = value;
                    value = LineMinimise(function, x, directions[d], value);
                    if (before - value > biggestDecrease)
                    {
                        biggestDecrease = before - value;
                        biggest = d;
                    }
                }
                if (2.0 * (start - value) <= Tolerance * (Math.Abs(start) + Math.Abs(value)) + 1e-20)
                {
                    return value;
                }
                double[] moved = new double[x.Length];
                bool any = false;
                for (int i = 0; i < x.Length; i++)
                {
                    moved[i] = x[i] - origin[i];
                    any |= moved[i] != 0.0;
                }
                if (any && directions.Count > 0)
                {
                    directions.RemoveAt(biggest);
                    directions.Add(moved);
                    value = LineMinimise(function, x, moved, value);
                }
            }
            return double.NaN;
        }

        private static double At(FunctionN function, double[] x, double[] direction, double t)
        {
            double[] point = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                point[i] = x[i] + t * direction[i];
            }
            double value = function(point);
            return double.IsNaN(value) ? double.PositiveInfinity : value;
        }

        /// <summary>
        /// Brackets the minimum along direction, narrows it by golden section and moves x there
        /// when that is lower.
        /// </summary>
        private static double LineMinimise(FunctionN function, double[] x, double[] direction, double value)
        {
            double a = 0.0, fa = value;
            double b = 1.0, fb = At(function, x, direction, b);
            if (fb > fa)
            {
                a = 1.0; fa = fb;
                b = 0.0; fb = value;
            }
            double c = b + Golden * (b - a);
            double fc = At(function, x, direction, c);
            for (int guard = 0; fc < fb && guard < 100; guard++)
            {
                a = b; fa = fb;
                b = c; fb = fc;
                c = b + Golden * (b - a);
                fc = At(function, x, direction, c);
            }
            double low = Math.Min(a, c), high = Math.Max(a, c);
            double inner1 = high - (high - low) / Golden, inner2 = low + (high - low) / Golden;
            double f1 = At(function, x, direction, inner1), f2 = At(function, x, direction, inner2);
            for (int i = 0; i < 100 && high - low > 1e-10 * (Math.Abs(low) + Math.Abs(high)) + 1e-14; i++)
            {
                if (f1 < f2)
                {
                    high = inner2; inner2 = inner1; f2 = f1;
                    inner1 = high - (high - low) / Golden;
                    f1 = At(function, x, direction, inner1);
                }
                else
                {
                    low = inner1; inner1 = inner2; f1 = f2;
                    inner2 = low + (high - low) / Golden;
                    f2 = At(function, x, direction, inner2);
                }
            }
            double t = f1 < f2 ? inner1 : inner2;
            double best = Math.Min(f1, f2);
            if (fb < best)
            {
                t = b;
                best = fb;
            }
            if (best < value)
            {
                for (int i = 0; i < x.Length; i++)
                {
                    x[i] += t * direction[i];
                }
                return best;
            }
            return value;
        }
    }
}
