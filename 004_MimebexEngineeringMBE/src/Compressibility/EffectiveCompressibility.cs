/*
 * Combines fluid and rock compressibilities into single effective values for material-balance
 * pressure terms. Each method checks its inputs with the shared validators, weights water and
 * formation compressibility by saturation, and divides by the hydrocarbon saturation. TotalSystem
 * instead adds up saturation-weighted terms. The methods are independent and keep no state.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.MBE.Compressibility;

public static class EffectiveCompressibility
{
    public static double ForUndersaturatedOil(double co, double cw, double cf, double Swc)
    {
        Validate.That(co, nameof(co)).IsNonNegative();
        Validate.That(cw, nameof(cw)).IsNonNegative();
        Validate.That(cf, nameof(cf)).IsNonNegative();
        // Capping Swc at 0.99 keeps the divisor 1 - Swc at least 0.01, so the result stays finite;
        // e.g. co=1e-5, cw=3e-6, cf=4e-6, Swc=0.2 gives 1e-5 + (6e-7 + 4e-6)/0.8 = 1.575e-5.
        Validate.That(Swc, nameof(Swc)).IsInRange(0, 0.99);

        var oilSaturation = 1.0 - Swc;
        return co + (cw * Swc + cf) / oilSaturation;
    }

    public static double ForGasReservoir(double cw, double cf, double Sw)
    {
        Validate.That(cw, nameof(cw)).IsNonNegative();
        Validate.That(cf, nameof(cf)).IsNonNegative();
        Validate.That(Sw, nameof(Sw)).IsInRange(0, 0.99);

        var gasSaturation = 1.0 - Sw;
        return (Sw * cw + cf) / gasSaturation;
    }

    public static double ForGeopressured(
        double cw,
        double cf,
        double Sw,
        double dRswdp,
        double Bg,
        double Bw)
    {
        Validate.That(cw, nameof(cw)).IsNonNegative();
        Validate.That(cf, nameof(cf)).IsNonNegative();
        Validate.That(Sw, nameof(Sw)).IsInRange(0, 0.99);
        Validate.That(dRswdp, nameof(dRswdp)).IsNonNegative();
        Validate.That(Bg, nameof(Bg)).IsPositive();
        Validate.That(Bw, nameof(Bw)).IsPositive();

        // Gas released from the water per unit pressure drop is added to the water
        // compressibility, scaled by the ratio Bg/Bw.
        var effectiveCw = cw + Bg / Bw * dRswdp;
        var gasSaturation = 1.0 - Sw;
        return (Sw * effectiveCw + cf) / gasSaturation;
    }

    public static double PoreVolume(double cw, double cf, double Swc)
    {
        Validate.That(cw, nameof(cw)).IsNonNegative();
        Validate.That(cf, nameof(cf)).IsNonNegative();
        Validate.That(Swc, nameof(Swc)).IsInRange(0, 0.99);

        var oilSaturation = 1.0 - Swc;
        return (cw * Swc + cf) / oilSaturation;
    }

    public static double TotalSystem(double cg, double cw, double cf, double Sg, double Sw)
    {
        Validate.That(cg, nameof(cg)).IsNonNegative();
        Validate.That(cw, nameof(cw)).IsNonNegative();
        Validate.That(cf, nameof(cf)).IsNonNegative();
        Validate.That(Sg, nameof(Sg)).IsInRange(0, 1);
        Validate.That(Sw, nameof(Sw)).IsInRange(0, 1);

        // Saturations that miss 1 by more than 0.01 are rejected, so a small rounding gap still
        // passes; no oil saturation enters this sum.
        if (Math.Abs(Sg + Sw - 1.0) > 0.01)
            throw new ArgumentException("Gas and water saturations must sum to 1.");

        return Sg * cg + Sw * cw + cf;
    }
}
