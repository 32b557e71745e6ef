namespace Mimebex.Numerics.Laplace;

using System;
using System.Numerics;

/// <summary>
/// Numerical inverse Laplace transform using the fixed-Talbot method.
/// </summary>
/// <remarks>
/// <para>
/// The method evaluates F(s) at N complex points along a deformed Bromwich contour
/// whose scale r = 2N/(5t) depends on the evaluation time t.
/// </para>
/// </remarks>
public static class Talbot
{
	/// <summary>
	/// Default number of Talbot contour points.
	/// </summary>
	public const int DefaultN = 24;

	/// <summary>
	/// Evaluates the Talbot numerical inverse Laplace transform at a single time point.
	/// </summary>
	/// <param name="f">
	/// The Laplace-domain function F(s), taking a complex scalar s and returning a
	/// complex value.
	/// </param>
	/// <param name="t">The time at which to evaluate the inverse transform.</param>
	/// <param name="n">
	/// Number of Talbot contour points. Must be at least 2. Default is 24.
	/// Larger N gives higher accuracy but costs more objective evaluations.
	/// </param>
	/// <returns>
	/// The approximate value of the inverse Laplace transform f(t) at the specified time.
	/// </returns>
	/// <exception cref="ArgumentOutOfRangeException">
	/// <paramref name="t"/> is ≤ 0, NaN, or infinite — the contour is undefined for these values.
	/// </exception>
	/// <exception cref="ArgumentException">
	/// <paramref name="n"/> is less than 2, or exceeds 64.
	/// </exception>
	public static double Inverse(Func<Complex, Complex> f, double t, int n = DefaultN)
	{
		ArgumentNullException.ThrowIfNull(f);
		ValidateN(n);
		if (t <= 0 || double.IsNaN(t) || double.IsInfinity(t))
			throw new ArgumentOutOfRangeException(nameof(t), t,
				"Time must be a finite positive value.");

		// The contour scale is r = v0/t; for example, n = 24 gives v0 = 9.6.
		double v0 = 2.0 * n / 5.0;
		double invT = 1.0 / t;
		Complex sZero = v0 * invT;

		// f(t) = 2/(5t) * [0.5*e^v0 * F(v0) + Σ e^{s_k} F(s_k) * (1 + i*(1+cot²θ_k)*θ_k - cot θ_k)]
		Complex result = 0.5 * Complex.Exp(v0) * f(sZero);

		for (int k = 1; k < n; k++)
		{
			// k runs from 1 to n − 1, so θ stays strictly between 0 and π and cot θ is finite.
			double theta = k * Math.PI / n;
			double cot = 1.0 / Math.Tan(theta);
			Complex sK = v0 * theta * new Complex(cot, 1.0);
			Complex s = sK * invT;
			Complex weight = new Complex(1.0, theta * (1.0 + cot * cot) - cot);
			result += Complex.Exp(sK) * f(s) * weight;
		}

		// 0.4 is the 2/5 prefactor. Only the real part is kept, since f(t) is real.
		return 0.4 * result.Real * invT;
	}

	private static void ValidateN(int n)
	{
		if (n <= 1)
			throw new ArgumentException("Talbot N must be at least 2.", nameof(n));
		if (n > 64)
			throw new ArgumentException("Talbot N should not exceed 64 for numerical stability.", nameof(n));
	}
}
