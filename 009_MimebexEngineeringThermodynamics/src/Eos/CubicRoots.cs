using System;

namespace Mimebex.Engineering.Thermodynamics.Eos;

/// <summary>
/// Real roots of the generalized cubic EoS for the compressibility factor Z.
/// </summary>
/// <remarks>
/// Z satisfies
/// <code>Z^3 + (uB - B - 1) Z^2 + (A + wB^2 - uB - uB^2) Z - (AB + wB^2 + wB^3) = 0</code>
///
/// A cubic has either one or three real roots; how many of them lie above the
/// covolume decides whether the state is single- or two-phase. Cardano's method is
/// used, with the trigonometric form for the three-root case. Only real roots are
/// returned.
/// </remarks>
public static class CubicRoots
{
    /// <summary>
    /// Physical real roots of Z.
    /// </summary>
    /// <param name="u">Generalized-cubic coefficient <c>u</c>.</param>
    /// <param name="w">Generalized-cubic coefficient <c>w</c>.</param>
    /// <param name="A">The <c>A</c> mixing parameter.</param>
    /// <param name="B">The <c>B</c> mixing parameter.</param>
    /// <returns>
    /// One root when the cubic is single-phase, two when it describes a liquid and a
    /// vapor root together, the liquid root first.
    /// </returns>
    public static double[] FindZRoots(double u, double w, double A, double B)
    {
        // The pair reports a count of 1 or 2, so the array has one element when the liquid and
        // vapor roots coincide or only one physical root exists.
        FindZRootPair(u, w, A, B, out var zL, out var zV, out var count);
        return count == 2 ? new[] { zL, zV } : new[] { zL };
    }

    /// <summary>
    /// c, s and r are the Z^2, Z and constant coefficients of the monic cubic in the remarks; for
    /// example, c expands to uB - B - 1.
    /// </summary>
    internal static (double c, double s, double r) Coefficients(double u, double w, double A, double B)
    {
        var c = -(1.0 + B - (u * B));
        var s = A + (w * B * B) - (u * B) - (u * B * B);
        var r = -((A * B) + (w * B * B) + (w * B * B * B));
        return (c, s, r);
    }

    /// <summary>
    /// The liquid and vapor roots together, allocation-free.
    /// </summary>
    /// <remarks>
    /// <paramref name="zL"/> is the smallest and <paramref name="zV"/> the largest real
    /// root above the covolume. When only one such root exists, or the two coincide
    /// within <c>1e-6</c>, both receive it and <paramref name="count"/> is 1.
    /// </remarks>
    public static void FindZRootPair(double u, double w, double A, double B, out double zL, out double zV, out int count)
    {
        var (c, s, r) = Coefficients(u, w, A, B);
        SolveCubicInto(1.0, c, s, r, out var r0, out var r1, out var r2, out var nRoots);

        // The covolume is a hard lower bound: Z below B is unphysical.
        var zMin = double.PositiveInfinity;
        var zMax = double.NegativeInfinity;
        var physical = 0;
        // Only the first nRoots slots hold roots. The 1e-10 margin also drops roots lying
        // numerically on the covolume, not just those below it.
        if (nRoots >= 1 && r0 > B + 1e-10) { physical++; zMin = Math.Min(zMin, r0); zMax = Math.Max(zMax, r0); }
        if (nRoots >= 2 && r1 > B + 1e-10) { physical++; zMin = Math.Min(zMin, r1); zMax = Math.Max(zMax, r1); }
        if (nRoots >= 3 && r2 > B + 1e-10) { physical++; zMin = Math.Min(zMin, r2); zMax = Math.Max(zMax, r2); }

        // Reported against A because no root clears B for this (A, B) pair.
        if (physical == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(A),
                $"A = {A:G6}, B = {B:G6}",
                $"Cubic EoS has no root above the covolume B for u = {u:G6}, w = {w:G6}. " +
                "The (A, B) pair describes no physical state.");
        }

        // With three physical roots, the middle one is discarded. Roots closer than 1e-6 are
        // collapsed so that a near-double root is not reported as two phases.
        if (physical >= 2 && Math.Abs(zMax - zMin) > 1e-6)
        {
            zL = zMin;
            zV = zMax;
            count = 2;
        }
        else
        {
            zL = zV = zMin;
            count = 1;
        }
    }

    /// <summary>
    /// Real roots of <c>a x^3 + b x^2 + c x + d</c>, reduced to Cardano's depressed form
    /// <c>x^3 + p x + q</c>.
    /// </summary>
    private static void SolveCubicInto(double a, double b, double c, double d,
        out double r0, out double r1, out double r2, out int nRoots)
    {
        // Unused slots are zeroed so every out value is defined whatever nRoots is.
        r0 = r1 = r2 = 0.0;
        nRoots = 0;

        var bp = b / a;
        var cp = c / a;
        var dp = d / a;
        var p2 = bp * bp;
        var p3 = p2 * bp;
        var p = cp - (p2 / 3.0);
        var q = ((2.0 * p3) / 27.0) - (bp * cp / 3.0) + dp;
        var d0 = (q * q / 4.0) + (p * p * p / 27.0);
        // The discriminant tolerance is relative to the larger of the two terms but never exceeds
        // 1e-12. This means small-magnitude cubics are not all classed as repeated-root.
        var disc = 1e-12 * Math.Min(1.0, Math.Max(q * q / 4.0, Math.Abs(p * p * p / 27.0)));

        // A positive discriminant gives one real root by Cardano's formula.
        if (d0 > disc)
        {
            var sq = Math.Sqrt(d0);
            var s1 = CubeRoot((-q / 2.0) + sq);
            var s2 = CubeRoot((-q / 2.0) - sq);
            r0 = s1 + s2 - (bp / 3.0);
            nRoots = 1;
            return;
        }

        // A zero discriminant gives a double root, returned once in r1. If u is also negligible,
        // the three roots merge into one triple root.
        if (Math.Abs(d0) <= disc)
        {
            var u = CubeRoot(-q / 2.0);
            if (Math.Abs(3.0 * u) <= 1e-12 * Math.Max(1.0, Math.Abs(bp / 3.0)))
            {
                r0 = -bp / 3.0;
                nRoots = 1;
                return;
            }

            r0 = (2.0 * u) - (bp / 3.0);
            r1 = -u - (bp / 3.0);
            nRoots = 2;
            return;
        }

        // Three distinct real roots. Here d0 < 0 forces p < 0, so the square root is real and p *
        // m is nonzero. The clamp keeps rounding from pushing the acos argument outside [-1, 1].
        var m = 2.0 * Math.Sqrt(-p / 3.0);
        var arg = Math.Acos(Math.Clamp(3.0 * q / (p * m), -1.0, 1.0)) / 3.0;
        r0 = (m * Math.Cos(arg)) - (bp / 3.0);
        r1 = (m * Math.Cos(arg - (2.0 * Math.PI / 3.0))) - (bp / 3.0);
        r2 = (m * Math.Cos(arg - (4.0 * Math.PI / 3.0))) - (bp / 3.0);
        nRoots = 3;
    }

    /// <summary>
    /// Math.Pow returns NaN for a negative base with a fractional exponent, so the sign is split
    /// off.
    /// </summary>
    private static double CubeRoot(double x) => x >= 0.0 ? Math.Pow(x, 1.0 / 3.0) : -Math.Pow(-x, 1.0 / 3.0);
}
