/*
 * Splits total underground withdrawal F into the fractions supplied by oil expansion, gas-cap
 * expansion, water influx and rock/water compressibility, each index being that drive's volume
 * divided by F. CalculateAll runs the four calculations in turn and packs them into
 * DriveIndicesResult, whose Sum and IsBalanced check that the fractions add up to about one.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.MBE.DriveIndices;

public static class DriveIndexCalculator
{
    public static double DDI(double N, double Eo, double F)
    {
        Validate.That(N, nameof(N)).IsPositive();
        Validate.That(F, nameof(F)).IsPositive();
        return N * Eo / F;
    }

    public static double GDI(double N, double m, double Eg, double F)
    {
        Validate.That(N, nameof(N)).IsPositive();
        Validate.That(m, nameof(m)).IsNonNegative();
        Validate.That(Eg, nameof(Eg)).IsNonNegative();
        Validate.That(F, nameof(F)).IsPositive();
        return N * m * Eg / F;
    }

    public static double WDI(double We, double F)
    {
        Validate.That(We, nameof(We)).IsNonNegative();
        Validate.That(F, nameof(F)).IsPositive();
        return We / F;
    }

    public static double CDI(double N, double Efw, double F)
    {
        Validate.That(N, nameof(N)).IsPositive();
        Validate.That(Efw, nameof(Efw)).IsNonNegative();
        Validate.That(F, nameof(F)).IsPositive();
        return N * Efw / F;
    }

    public static DriveIndicesResult CalculateAll(double N, double Eo, double m, double Eg, double Efw, double We, double F)
    {
        var ddi = DDI(N, Eo, F);
        var gdi = GDI(N, m, Eg, F);
        var wdi = WDI(We, F);
        var cdi = CDI(N, Efw, F);
        return new DriveIndicesResult(ddi, gdi, wdi, cdi);
    }

    public static double InferWaterInflux(double F, double N, double Et)
    {
        Validate.That(F, nameof(F)).IsPositive();
        Validate.That(N, nameof(N)).IsPositive();
        var inferred = F - N * Et;
        // Influx is whatever withdrawal is left after N·Et, and a negative remainder is reported
        // as zero; e.g. F=100 with N·Et=120 gives 0 rather than -20.
        return Math.Max(0.0, inferred);
    }
}

public readonly record struct DriveIndicesResult(double DDI, double GDI, double WDI, double CDI)
{
    public double Sum => DDI + GDI + WDI + CDI;
    /// <summary>
    /// With the default tolerance, sums from 0.95 to 1.05 count as balanced.
    /// </summary>
    public bool IsBalanced(double tolerance = 0.05) => Math.Abs(Sum - 1.0) <= tolerance;
    public DriveMechanism DominantDrive
    {
        get
        {
            // The first index within 1e-10 of the maximum wins, checked in the order depletion,
            // gas cap, water, so ties go to the earlier drive; compressibility is returned only
            // when none of the first three matches.
            var max = Math.Max(Math.Max(DDI, GDI), Math.Max(WDI, CDI));
            if (Math.Abs(max - DDI) < 1e-10) return DriveMechanism.Depletion;
            if (Math.Abs(max - GDI) < 1e-10) return DriveMechanism.GasCap;
            if (Math.Abs(max - WDI) < 1e-10) return DriveMechanism.Water;
            return DriveMechanism.Compressibility;
        }
    }
}
