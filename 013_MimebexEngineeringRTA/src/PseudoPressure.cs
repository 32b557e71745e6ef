/*
 * Wraps gas pseudopressure and pseudotime as validated, immutable values and computes
 * pseudopressure from a PVT surface. Every computed value passes through
 * PseudoPressure.FromPsiSquaredPerCp. A non-finite or negative integral result therefore throws
 * ArgumentOutOfRangeException instead of producing an instance. Both value types compare with an
 * absolute tolerance of 1e-15 in their own units.
 */
using Mimebex.Engineering.PTA.Gas;

namespace Mimebex.Engineering.RTA;

public static class GasPseudoPressure
{
    /// <summary>
    /// Reservoir pseudopressure at <paramref name="pressure"/>, psi²/cp.
    /// </summary>
    public static PseudoPressure At(double pressure, GasPvtSurface surface)
    {
        ArgumentNullException.ThrowIfNull(surface);
        return PseudoPressure.FromPsiSquaredPerCp(
            PTA.Gas.Pseudopressure.Evaluate(pressure, surface, pRef: 0));
    }

    /// <summary>
    /// Reservoir pseudopressure integrated from
    /// <paramref name="referencePressure"/> to <paramref name="pressure"/>.
    /// </summary>
    public static PseudoPressure At(double pressure,
        GasPvtSurface surface, double referencePressure)
    {
        ArgumentNullException.ThrowIfNull(surface);
        // A pressure equal to the reference is allowed; only a pressure strictly below the
        // reference is rejected.
        if (pressure < referencePressure)
        {
            throw new ArgumentOutOfRangeException(
                nameof(pressure), pressure,
                "The pseudopressure reference pressure must not exceed the " +
                "pressure itself.");
        }

        return PseudoPressure.FromPsiSquaredPerCp(
            PTA.Gas.Pseudopressure.Evaluate(
                pressure, surface, referencePressure));
    }

    /// <summary>
    /// Each pressure is integrated from a reference of zero, as in the single-value overload; the
    /// result keeps the input order and length.
    /// </summary>
    public static IReadOnlyList<PseudoPressure> At(
        IReadOnlyList<double> pressures, GasPvtSurface surface)
    {
        ArgumentNullException.ThrowIfNull(pressures);
        ArgumentNullException.ThrowIfNull(surface);

        var values = new PseudoPressure[pressures.Count];
        for (int i = 0; i < pressures.Count; i++)
            values[i] = At(pressures[i], surface);
        return values;
    }
}

/// <summary>
/// Validated reservoir pseudopressure in psi²/cp.
/// </summary>
public sealed class PseudoPressure : IEquatable<PseudoPressure>
{
    public double PsiSquaredPerCp { get; }

    private PseudoPressure(double psiSquaredPerCp)
    {
        PsiSquaredPerCp = psiSquaredPerCp;
    }

    /// <summary>
    /// Finiteness is checked first, so NaN and infinities get the finiteness message; zero passes
    /// both checks.
    /// </summary>
    public static PseudoPressure FromPsiSquaredPerCp(double psiSquaredPerCp)
    {
        if (!double.IsFinite(psiSquaredPerCp))
        {
            throw new ArgumentOutOfRangeException(
                nameof(psiSquaredPerCp), psiSquaredPerCp,
                "Pseudopressure must be finite.");
        }
        if (psiSquaredPerCp < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(psiSquaredPerCp), psiSquaredPerCp,
                "Pseudopressure must be non-negative.");
        }

        return new PseudoPressure(psiSquaredPerCp);
    }

    /// <summary>
    /// Null compares unequal. Otherwise two values are equal when they differ by less than 1e-15
    /// psi²/cp, so 0 and 1e-16 are equal while 0 and 1e-14 are not.
    /// </summary>
    public bool Equals(PseudoPressure other)
        => other != null && Math.Abs(PsiSquaredPerCp - other.PsiSquaredPerCp) < 1e-15;

    public override bool Equals(object obj) => Equals(obj as PseudoPressure);

    public override int GetHashCode() => PsiSquaredPerCp.GetHashCode();
}

public sealed class PseudoTime : IEquatable<PseudoTime>
{
    public double Days { get; }

    private PseudoTime(double days)
    {
        Days = days;
    }

    /// <summary>
    /// Same rules as for pseudopressure: the value is checked for finiteness first, then for sign,
    /// and zero days are allowed.
    /// </summary>
    public static PseudoTime FromDays(double days)
    {
        if (!double.IsFinite(days))
        {
            throw new ArgumentOutOfRangeException(
                nameof(days), days, "Pseudotime must be finite.");
        }
        if (days < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(days), days, "Pseudotime must be non-negative.");
        }

        return new PseudoTime(days);
    }

    /// <summary>
    /// Null is unequal, and values within 1e-15 days of each other count as equal.
    /// </summary>
    public bool Equals(PseudoTime other)
        => other != null && Math.Abs(Days - other.Days) < 1e-15;

    public override bool Equals(object obj) => Equals(obj as PseudoTime);

    public override int GetHashCode() => Days.GetHashCode();
}
