using System;

namespace GDownloader
{
    /// <summary>
    /// Cubic spline through points with strictly increasing x. An end whose slope is NaN is
    /// natural (second derivative 0); any other end is clamped to the given slope.
    /// </summary>
    class CubicSpline
    {
        /// <summary>
        /// Fits the spline through (x, y) and returns its values at xs. Points outside x follow
        /// the cubic of the nearest interval.
        /// </summary>
        public float[] FitAndEval(float[] x, float[] y, float[] xs, float startSlope, float endSlope, bool debug)
        {
            int n = x.Length;
            double[] h = new double[n - 1];
            for (int i = 0; i < n - 1; i++)
                h[i] = (double)x[i + 1] - x[i];

            // Tridiagonal system for the second derivatives M: a[i] M[i-1] + b[i] M[i] + c[i] M[i+1] = d[i].
            double[] a = new double[n], b = new double[n], c = new double[n], d = new double[n];
            b[0] = 1;
            if (!float.IsNaN(startSlope))
            {
                b[0] = 2 * h[0];
                c[0] = h[0];
                d[0] = 6 * (((double)y[1] - y[0]) / h[0] - startSlope);
            }
            for (int i = 1; i < n - 1; i++)
            {
                a[i] = h[i - 1];
                b[i] = 2 * (h[i - 1] + h[i]);
                c[i] = h[i];
                d[i] = 6 * (((double)y[i + 1] - y[i]) / h[i] - ((double)y[i] - y[i - 1]) / h[i - 1]);
            }
            b[n - 1] = 1;
            if (!float.IsNaN(endSlope))
            {
                a[n - 1] = h[n - 2];
                b[n - 1] = 2 * h[n - 2];
                d[n - 1] = 6 * (endSlope - ((double)y[n - 1] - y[n - 2]) / h[n - 2]);
            }

            // Thomas algorithm: forward elimination, then back substitution.
            for (int i = 1; i < n; i++)
            {
                double w = a[i] / b[i - 1];
                b[i] -= w * c[i - 1];
                d[i] -= w * d[i - 1];
            }
            double[] M = new double[n];
            M[n - 1] = d[n - 1] / b[n - 1];
            for (int i = n - 2; i >= 0; i--)
                M[i] = (d[i] - c[i] * M[i + 1]) / b[i];
            if (debug)
                Console.WriteLine("CubicSpline second derivatives: " + string.Join(" ", M));

            float[] ys = new float[xs.Length];
            for (int j = 0; j < xs.Length; j++)
            {
                int k = 0;
                while (k < n - 2 && xs[j] > x[k + 1])
                    k++;
                double l = xs[j] - (double)x[k], r = x[k + 1] - (double)xs[j];
                ys[j] = (float)((M[k] * r * r * r + M[k + 1] * l * l * l) / (6 * h[k])
                    + (y[k] / h[k] - M[k] * h[k] / 6) * r + (y[k + 1] / h[k] - M[k + 1] * h[k] / 6) * l);
            }
            return ys;
        }
    }
}
