namespace BelneLia.Ethylene.Furnace
{
    internal partial class BestTermFinder
    {
        /// <summary>
        /// Fits the residuals as coefficientY + coefficientX * x1 * x2 by weighted least squares,
        /// from the sums ComputeSumY leaves and the cached sums of the product (variable 0 is the
        /// offset, 1 in every row). fitError is the weighted squared error that remains; all
        /// three are NaN when the product does not vary or can't be evaluated.
        /// </summary>
        private void ComputeCoefficients(int index1, int index2, out double coefficientX, out double coefficientY, out double fitError)
        {
            double sumT = _cache.Sum(index1, index2, 0, 0);
            double sumTT = _cache.Sum(index1, index2, index1, index2);
            double sumTY = 0.0;
            for (int i = 0; i < _rowCount; i++)
            {
                sumTY += _weights[i] * _values[index1, i] * _values[index2, i] * _residuals[i];
            }
            double determinant = _weightSum * sumTT - sumT * sumT;
            if (!(determinant > 1e-12 * _weightSum * sumTT) || double.IsInfinity(determinant) || double.IsNaN(sumTY))
            {
                coefficientX = coefficientY = fitError = double.NaN;
                return;
            }
            coefficientX = (_weightSum * sumTY - sumT * _sumY) / determinant;
            coefficientY = (_sumY - coefficientX * sumT) / _weightSum;
            fitError = _sumYY - coefficientY * _sumY - coefficientX * sumTY;
        }
    }
}
