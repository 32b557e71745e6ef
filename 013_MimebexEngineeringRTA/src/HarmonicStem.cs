using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>The <i>b</i> = 1 stem of the Arps decline model: q<sub>D</sub>(t<sub>Dd</sub>) = 1/(1 + t<sub>Dd</sub>).</summary>
public static class HarmonicStem
{
    /// <summary>The normalized rate on the harmonic stem, q<sub>D</sub> = 1/(1 + t<sub>Dd</sub>), for a finite, non-negative dimensionless decline time <c>t</c><sub>Dd</sub>.</summary>
    public static double DimensionlessRate(double dimensionlessDeclineTime)
    {
        if (!double.IsFinite(dimensionlessDeclineTime) || dimensionlessDeclineTime < 0d)
            throw new ArgumentOutOfRangeException(nameof(dimensionlessDeclineTime), dimensionlessDeclineTime,
                "Dimensionless decline time tDd must be finite and non-negative.");
        // t_Dd = 0 gives 1 and t_Dd = 3 gives 0.25. The check above keeps the denominator at 1 or
        // more.
        return 1d / (1d + dimensionlessDeclineTime);
    }
}

/// <summary>The hyperbolic normalized-rate stem of the Arps decline model for a decline exponent <b>b</b> strictly between 0 and 1.</summary>
/// <remarks>The stem is q<sub>D</sub>(t<sub>Dd</sub>) = exp[-ln(1 + bt<sub>Dd</sub>)/b]. The endpoints are excluded: b = 0 is the exponential member and b = 1 is <see cref="HarmonicStem"/>.</remarks>
public static class HyperbolicStem
{
    /// <summary>The lower, excluded bound of the Arps decline exponent b, 0: the exponential member of the Arps family.</summary>
    public const double MinimumDeclineExponent = 0d;

    /// <summary>The upper, excluded bound of the Arps decline exponent b, 1: the harmonic stem, which ships separately as <see cref="HarmonicStem"/>.</summary>
    public const double MaximumDeclineExponent = 1d;

    /// <summary>The normalized rate on the Arps hyperbolic stem, q<sub>D</sub>(t<sub>Dd</sub>) = exp[-ln(1 + bt<sub>Dd</sub>)/b], for the Arps decline exponent <c>b</c> and the dimensionless decline time <c>t</c><sub>Dd</sub>.</summary>
    public static double DimensionlessRate(double dimensionlessDeclineTime, double declineExponent)
    {
        ValidateTime(dimensionlessDeclineTime);
        ValidateExponent(declineExponent);
        // Worked example: b = 0.5 and t_Dd = 2 give exp(-ln 2/0.5) = 2^-2 = 0.25.
        return Math.Exp(-Log1p(declineExponent * dimensionlessDeclineTime) / declineExponent);
    }

    /// <summary>The dimensionless cumulative production on the Arps hyperbolic stem, R<sub>D</sub>(t<sub>Dd</sub>) = [(1 + bt<sub>Dd</sub>)<sup>(b−1)/b</sup> − 1]/(b − 1), for the Arps decline exponent <c>b</c> and the dimensionless decline time <c>t</c><sub>Dd</sub>.</summary>
    public static double DimensionlessCumulative(double dimensionlessDeclineTime, double declineExponent)
    {
        ValidateTime(dimensionlessDeclineTime);
        ValidateExponent(declineExponent);
        // b and 1 - b are both divisors here, which is why the exponent check excludes both
        // endpoints.
        double complement = 1d - declineExponent;
        // Worked example: b = 0.5 and t_Dd = 2 give -expm1(-ln 2)/0.5 = 0.5/0.5 = 1.
        return -Expm1(-(complement / declineExponent * Log1p(declineExponent * dimensionlessDeclineTime))) / complement;
    }

    /// <summary>
    /// For tiny x, 1 + x rounds away the digits of x, so a short series replaces the logarithm.
    /// </summary>
    private static double Log1p(double x) => Math.Abs(x) > 1e-8d
        ? Math.Log(1d + x)
        : x - x * x / 2d + x * x * x / 3d - x * x * x * x / 4d;

    /// <summary>
    /// Near zero, Exp(x) - 1 cancels to few correct digits, so small arguments take a polynomial
    /// instead.
    /// </summary>
    private static double Expm1(double x) => Math.Abs(x) > 1e-5d
        ? Math.Exp(x) - 1d
        : x + x * x / 2d + x * x * x / 6d + x * x * x * x / 24d;

    private static void ValidateTime(double dimensionlessDeclineTime)
    {
        if (!double.IsFinite(dimensionlessDeclineTime) || dimensionlessDeclineTime < 0d)
            throw new ArgumentOutOfRangeException(nameof(dimensionlessDeclineTime), dimensionlessDeclineTime,
                "Dimensionless decline time tDd must be finite and non-negative.");
    }

    private static void ValidateExponent(double declineExponent)
    {
        // b = 0 would divide by zero in the rate, and b = 1 zeroes the cumulative's denominator.
        if (!double.IsFinite(declineExponent) || declineExponent <= MinimumDeclineExponent || declineExponent >= MaximumDeclineExponent)
            throw new ArgumentOutOfRangeException(nameof(declineExponent), declineExponent,
                $"The Arps decline exponent b of a hyperbolic stem must lie strictly between {MinimumDeclineExponent} and {MaximumDeclineExponent}. " +
                $"b = {MinimumDeclineExponent} is the exponential member of the Arps family and b = {MaximumDeclineExponent} is the harmonic stem, which ships as HarmonicStem.");
    }
}
