namespace Mimebex.Numerics.Laplace;

using System;
using System.Numerics;

/// <summary>
/// Numerical inverse Laplace transform using the Fourier-series +
/// Euler-summation method (Abate &amp; Whitt 1995).
/// </summary>
/// <remarks>
/// <para>
/// The method uses damping parameter A = 18.4 (giving discretization error
/// ≈ 10^-8) and Euler summation order M = 8. The default N is 16 (N + M + 1 = 25 terms).
/// </para>
/// </remarks>
public static class Fourier
{
	/// <summary>
	/// Default number of Fourier terms before Euler summation.
	/// </summary>
	public const int DefaultN = 16;

	/// <summary>
	/// Damping parameter. A = 18.4 gives the scale factor e^(A/2) = e^9.2 and a
	/// discretization error ≈ 10^-8.
	/// </summary>
	private const double DampingA = 18.4;

	/// <summary>
	/// Binomial row size for Euler summation: an 8th-order weighted average of the
	/// partial sums S_N through S_{N+8}.
	/// </summary>
	private const int EulerOrder = 8;

	/// <summary>
	/// Evaluates the Fourier-series sum for a real-valued time-domain function.
	/// </summary>
	/// <param name="f">
	/// The Laplace-domain function F(s), taking a complex s and returning a complex value.
	/// </param>
	/// <param name="t">Time at which to evaluate (must be positive).</param>
	/// <param name="n">
	/// Number of terms (N in the series). Default 16.
	/// More terms increase accuracy but cost more objective evaluations.
	/// </param>
	/// <returns>Approximate value of f(t).</returns>
	/// <exception cref="ArgumentOutOfRangeException">
	/// <paramref name="t"/> is ≤ 0, NaN, or infinite.
	/// </exception>
	/// <exception cref="ArgumentException">
	/// <paramref name="n"/> is less than 2 or exceeds 64.
	/// </exception>
	public static double Inverse(Func<Complex, Complex> f, double t, int n = DefaultN)
	{
		ArgumentNullException.ThrowIfNull(f);
		ValidateN(n);
		if (t <= 0 || double.IsNaN(t) || double.IsInfinity(t))
			throw new ArgumentOutOfRangeException(nameof(t), t,
				"Time must be a finite positive value.");

		// This is the real part of every abscissa, A/(2t). For example, t = 2 gives 4.6, with
		// imaginary steps of π/2.
		double A = DampingA / (2.0 * t);
		double pi_t = Math.PI / t;

		// Evaluate the Fourier series S(t).
		// First pass: compute running sums S_N through S_{N + M}.
		// Each Euler-weighted term uses W(M, N+k) = C(M, k) * 2^{-M}.
		// This is the binomial distribution PMF, computed incrementally.

		// Row of Euler weights: C(M, k) for k = 0..M
		double[] eulerRow = EulerBinomialRow(EulerOrder);

		double S = 0.0;          // running sum S_0, S_1, ...
		double Stot = 0.0;       // weighted total

		// Compute N + M + 1 terms for the running sum
		int maxK = n + EulerOrder;
		// Makes n + 9 calls to f, which is 25 for the default n = 16.
		for (int k = 0; k <= maxK; k++)
		{
			// s_k = A + i*k*π/t
			Complex s = new Complex(A, k * pi_t);
			// Only the real part of F(s) enters the sum.
			double term = f(s).Real; // f(t) is real; only the real part contributes

			// Halve first term (k = 0)
			if (k == 0) term *= 0.5;

			// Alternating sign
			double sign = (k & 1) == 0 ? 1.0 : -1.0;
			S += sign * term;

			// Euler-weighted accumulation where k ≥ N
			if (k >= n)
			{
				// S here is the partial sum through term k, so the weights run over S_n to
				// S_{n+8}.
				double weight = eulerRow[k - n];
				Stot += weight * S;
			}
		}

		// f(t) = e^{A/2}/t * (Stot * 2^{-M})
		double mWeightSum = Math.Pow(2.0, -EulerOrder);
		// The order-8 binomial weights sum to 256. Multiplying by 2^{-8} makes the Euler step a
		// weighted average of the partial sums.
		double result = Math.Exp(DampingA / 2.0) / t * Stot * mWeightSum;
		return result;
	}

	/// <summary>
	/// Computes the Euler weight row C(M, k) for k = 0, 1, ..., M using
	/// the incremental binomial identity:
	/// C(M,0) = 1
	/// C(M, k) = C(M, k-1) * (M - k + 1)/k
	/// </summary>
	private static double[] EulerBinomialRow(int m)
	{
		double[] weights = new double[m + 1];
		weights[0] = 1.0;
		for (int k = 1; k <= m; k++)
		{
			// Multiplying before dividing keeps every step an exact integer. For m = 8 the row is
			// 1, 8, 28, 56, 70, 56, 28, 8, 1.
			weights[k] = weights[k - 1] * (m - k + 1) / k;
		}
		return weights;
	}

	private static void ValidateN(int n)
	{
		// n = 2 is the smallest value accepted, and 64 the largest.
		if (n <= 1)
			throw new ArgumentException("Fourier N must be at least 2.", nameof(n));
		if (n > 64)
			throw new ArgumentException("Fourier N should not exceed 64 for numerical stability.", nameof(n));
	}
}
