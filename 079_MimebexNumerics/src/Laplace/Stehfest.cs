namespace Mimebex.Numerics.Laplace;

using System;

/// <summary>
/// Numerical inverse Laplace transform using the Gaver-Stehfest algorithm.
/// </summary>
/// <remarks>
/// <para>
/// The method requires an even number of terms N (2 ≤ N ≤ 30, typically 10–18).
/// The Gaver-Stehfest algorithm requires real-valued Laplace-domain
/// evaluations, making it the only transform in this library suitable for targets
/// that cannot evaluate complex functions.
/// </para>
/// <para>
/// The weights are built from factorials held as <c>double</c> values.
/// </para>
/// </remarks>
public static partial class Stehfest
{
	/// <summary>
	/// Default number of Stehfest terms. 14 is the canonical choice
	/// for double precision.
	/// </summary>
	public const int DefaultN = 14;

	/// <summary>
	/// Maximum term count.
	/// </summary>
	private const int MaxN = 30;

	/// <summary>One slot per even term count up to <see cref="MaxN"/>.</summary>
	private static readonly double[][] WeightTables = new double[15][];

	/// <summary>
	/// Evaluates the Gaver-Stehfest summation for a real-valued time-domain function.
	/// </summary>
	/// <param name="f">
	/// The Laplace-domain function F(s). The delegate receives a real scalar s and returns a
	/// real value. This is the only transform in this library with a real-target delegate
	/// shape, making it suitable for targets that cannot evaluate complex functions.
	/// </param>
	/// <param name="t">Time at which to evaluate (must be positive).</param>
	/// <param name="n">
	/// Number of terms. Must be even and positive. Default is 14.
	/// </param>
	/// <returns>Approximate value of f(t).</returns>
	/// <exception cref="ArgumentOutOfRangeException">
	/// <paramref name="t"/> is ≤ 0, NaN, or infinite.
	/// </exception>
	/// <exception cref="ArgumentException">
	/// <paramref name="n"/> is odd, non-positive, or > 30.
	/// </exception>
	public static double Inverse(Func<double, double> f, double t, int n = DefaultN)
	{
		ArgumentNullException.ThrowIfNull(f);
		ValidateN(n);
		if (t <= 0 || double.IsNaN(t) || double.IsInfinity(t))
			throw new ArgumentOutOfRangeException(nameof(t), t,
				"Time must be a finite positive value.");

		// weights.Length sets how many times f is called.
		double[] weights = Weights(n);
		// For example, t = 1 gives ln 2 ≈ 0.6931 per step.
		double log2_t = Math.Log(2.0) / t;

		// Accumulate the weighted sum at s = k·ln2/t, k = 1..N.
		double s = 0.0;
		double sum = 0.0;

		for (int k = 0; k < weights.Length; k++)
		{
			// s is incremented before use, so the first call is at ln2/t, never at s = 0, and the
			// last is at weights.Length·ln2/t.
			s += log2_t;
			sum += weights[k] * f(s);
		}

		double result = log2_t * sum;
		return result;
	}

	/// <summary>
	/// Evaluates the Gaver-Stehfest summation without closure allocation.
	/// </summary>
	public static double Inverse<TState>(Func<double, TState, double> f, TState state, double t, int n = DefaultN)
	{
		// This is the same summation as the overload above, with the state passed to every call of
		// f.
		ArgumentNullException.ThrowIfNull(f);
		ValidateN(n);
		if (t <= 0 || double.IsNaN(t) || double.IsInfinity(t))
			throw new ArgumentOutOfRangeException(nameof(t), t,
				"Time must be a finite positive value.");

		double[] weights = Weights(n);
		double log2_t = Math.Log(2.0) / t;
		double s = 0.0;
		double sum = 0.0;

		for (int k = 0; k < weights.Length; k++)
		{
			s += log2_t;
			sum += weights[k] * f(s, state);
		}

		double result = log2_t * sum;
		return result;
	}

	// ── Internal ──

	private static void ValidateN(int n)
	{
		if (n <= 0)
			throw new ArgumentException("Stehfest N must be positive.", nameof(n));
		// With an odd n, len = 2·(n/2) would be n − 1 and one term would be dropped.
		if (n % 2 != 0)
			throw new ArgumentException("Stehfest N must be even.", nameof(n));
		if (n > MaxN)
			throw new ArgumentException("Stehfest N should not exceed 30 for numerical stability.", nameof(n));
	}

	/// <summary>Weights for an even, validated <paramref name="n"/>, built once per term count.</summary>
	private static double[] Weights(int n) => WeightTables[n / 2 - 1] ??= BuildWeights(n);

	/// <summary>
	/// Precomputes Stehfest weights using the classic weight formula.
	/// </summary>
	private static double[] BuildWeights(int n)
	{
		// Factorials up to N
		double[] fact = FactorialsUpTo(n);

		int halfN = n / 2;
		// Equals n, because n is even.
		int len = 2 * halfN;
		double[] alpha = new double[len];

		// s = (-1)^(N/2)
		int s = 1;
		// Starts at (−1)^{N/2} but is flipped before its first use, so weight i gets the sign
		// (−1)^{N/2+i+1}. For N = 14 the first weight is positive.
		if (halfN % 2 != 0) s = -1;

		// Stehfest formula (1970): V_i = s * sum_{k=floor((i+2)/2)}^{min(i+1, N/2)} [
		//   k^(N/2) * (2k)! / ((N/2 - k)! * k! * (k - 1)! * (i + 1 - k)! * (2k - i - 1)!)
		// ]
		// These weights sum to zero and approximate the inversion operator.
		for (int i = 0; i < len; i++)
		{
			// With k counting from 1, this is the classic range floor((k+1)/2) to min(k, N/2),
			// shifted to a zero-based i.
			int lower = (i + 2) / 2;
			int upper = i + 1;
			if (upper > halfN) upper = halfN;

			double sum = 0.0;
			s = -s;
			for (int k = lower; k <= upper; k++)
			{
				// The bounds keep every factorial index within 0..N. 2k − i − 1 ≥ 0 because k ≥ (i
				// + 2)/2, and 2k ≤ N because k ≤ N/2.
				sum += Math.Pow(k, halfN) / fact[k]
					* (fact[2 * k] / fact[2 * k - i - 1])
					/ fact[halfN - k]
					/ fact[k - 1]
					/ fact[i + 1 - k];
			}
			alpha[i] = s * sum;
		}

		return alpha;
	}

	/// <summary>Factorials 0! through n!, as doubles.</summary>
	private static double[] FactorialsUpTo(int n)
	{
		// With n ≤ 30 the largest entry, 30! ≈ 2.65e32, stays well inside the double range.
		double[] fact = new double[n + 1];
		fact[0] = 1.0;
		for (int i = 1; i <= n; i++)
			fact[i] = i * fact[i - 1];
		return fact;
	}
}
