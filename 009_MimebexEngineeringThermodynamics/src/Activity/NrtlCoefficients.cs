using System;

namespace Mimebex.Engineering.Thermodynamics.Activity
{
    /// <summary>
    /// NRTL binary parameters in the layout τᵢⱼ = Aᵢⱼ + Bᵢⱼ/T (Bᵢⱼ in K) and Gᵢⱼ = exp(−αᵢⱼ τᵢⱼ).
    /// Aᵢⱼ and Bᵢⱼ need not be symmetric; α is. The matrices are copied, so later changes to the
    /// caller's arrays do not reach the coefficients.
    /// </summary>
    public sealed class NrtlCoefficients
    {
        private readonly double[,] _a;
        private readonly double[,] _b;
        private readonly double[,] _alpha;

        private NrtlCoefficients(double[,] a, double[,] b, double[,] alpha)
        {
            _a = a;
            _b = b;
            _alpha = alpha;
        }

        /// <summary>The number of components the matrices are sized for.</summary>
        public int Count => _a.GetLength(0);

        public double A(int i, int j) => _a[i, j];
        public double B(int i, int j) => _b[i, j];
        public double Alpha(int i, int j) => _alpha[i, j];

        /// <summary>Square matrices of one size, every entry finite.</summary>
        public static NrtlCoefficients Create(double[,] aij, double[,] bij, double[,] alpha)
        {
            ArgumentNullException.ThrowIfNull(aij);
            ArgumentNullException.ThrowIfNull(bij);
            ArgumentNullException.ThrowIfNull(alpha);
            int n = aij.GetLength(0);
            foreach (var m in new[] { aij, bij, alpha })
            {
                if (m.GetLength(0) != n || m.GetLength(1) != n)
                    throw new ArgumentException($"NRTL matrices must all be {n} x {n}.");
                foreach (double value in m)
                    if (!double.IsFinite(value))
                        throw new ArgumentException("NRTL parameters must be finite.");
            }
            return new NrtlCoefficients((double[,])aij.Clone(), (double[,])bij.Clone(), (double[,])alpha.Clone());
        }
    }
}
