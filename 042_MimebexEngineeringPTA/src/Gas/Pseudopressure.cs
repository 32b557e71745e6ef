using MathNet.Numerics.Integration;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Models;

namespace Mimebex.Engineering.PTA.Gas;

/// <summary>
/// Real-gas pseudopressure: the integral of <c>2p / (μz)</c> along the pressure axis, the
/// real-gas analog of oil pressure drawdown.
/// </summary>
public static class Pseudopressure
{
    /// <summary>Gas field-unit pressure group.</summary>
    public const double GasPressureGroup = 1422d;

    /// <summary>Oil field-unit pressure group.</summary>
    public const double OilPressureGroup = 141.2;

    /// <summary>Gauss-Legendre order on the pseudopressure integrand.</summary>
    public const int QuadratureOrder = 64;

    /// <summary>
    /// The gas pseudopressure <c>∫ 2p/(μ·z) dp</c> from <paramref name="pRef"/> (default zero)
    /// to <paramref name="pressure"/> (psi). Signed
    /// positive when <paramref name="pressure"/> is above the reference and negative below.
    /// </summary>
    public static double Evaluate(double pressure, GasPvtSurface surface, double pRef = 0.0)
    {
        ArgumentNullException.ThrowIfNull(surface);
        PtaFluidBounds.Pressure.Validate(pressure, nameof(pressure));
        PtaFluidBounds.Pressure.Validate(pRef, nameof(pRef));

        // Equal limits give zero without touching the surface.
        if (pressure == pRef)
        {
            return 0.0;
        }

        var lower = Math.Min(pressure, pRef);
        var upper = Math.Max(pressure, pRef);
        // The sign is applied afterward so the quadrature interval is always ordered. Every node
        // lies inside [lower, upper], so a table-backed surface must cover that whole interval or
        // At throws.
        var magnitude = GaussLegendreRule.Integrate(p => Integrand(p, surface), lower, upper, QuadratureOrder);
        var signed = pressure >= pRef ? magnitude : -magnitude;

        if (!double.IsFinite(signed))
        {
            throw new ArgumentOutOfRangeException(nameof(pressure), signed, "Pseudopressure integral must be a finite value.");
        }

        return signed;
    }

    /// <summary>
    /// Pseudopressure drawdown <c>ψ(from) − ψ(to)</c> — the real-gas analog of the oil well's
    /// pressure difference. Positive when <paramref name="fromPressure"/> is above
    /// <paramref name="toPressure"/>.
    /// </summary>
    public static double Delta(double fromPressure, double toPressure, GasPvtSurface surface)
    {
        ArgumentNullException.ThrowIfNull(surface);
        // Both terms integrate from zero, so a table-backed surface must span from zero to each
        // pressure or At throws for the lowest nodes. Example: Delta(3000, 2000) is positive.
        return Evaluate(fromPressure, surface, 0.0) - Evaluate(toPressure, surface, 0.0);
    }

    /// <summary>
    /// The gas rate rescaled to the oil field-unit kernel, <c>1422·Q_g·T/(141.2·μ_i)</c>.
    /// Throws when the rate or temperature is not finite and positive.
    /// </summary>
    public static double OilKernelRate(double gasRateMscfd, double temperatureR, double viscosityInitial)
    {
        if (!(gasRateMscfd > 0.0) || !double.IsFinite(gasRateMscfd))
        {
            throw new ArgumentOutOfRangeException(nameof(gasRateMscfd), gasRateMscfd, "Gas rate must be finite and positive.");
        }

        if (!(temperatureR > 0.0) || !double.IsFinite(temperatureR))
        {
            throw new ArgumentOutOfRangeException(nameof(temperatureR), temperatureR, "Reservoir temperature must be finite and positive.");
        }

        PtaFluidBounds.Viscosity.Validate(viscosityInitial, nameof(viscosityInitial));

        // Example: 1000 Mscf/d, 600 °R and μi = 0.02 cP give 1422·1000·600/(141.2·0.02) ≈ 3.02e8.
        return GasPressureGroup * gasRateMscfd * temperatureR / (OilPressureGroup * viscosityInitial);
    }

    /// <summary>
    /// Attaches a gas well to the oil kernel: returns the fluid <c>{B = 1, Ul = μ_i}</c> together with
    /// the rescaled rate <c>1422·Q_g·T_r/(141.2·μ_i)</c>.
    /// </summary>
    public static (Fluid fluid, double rate) ForOilKernel(double viscosityInitial, double gasRateMscfd, double temperatureR)
    {
        PtaFluidBounds.Viscosity.Validate(viscosityInitial, nameof(viscosityInitial));

        // With B = 1 and Ul = μi, the oil drop 141.2·q·B·μ/(k h) reduces to 1422·Qg·T/(k h).
        return (
            new Fluid { B = 1.0, Ul = viscosityInitial },
            OilKernelRate(gasRateMscfd, temperatureR, viscosityInitial));
    }

    private static double Integrand(double pressure, GasPvtSurface surface)
    {
        // The integrand 2p/(μz) is zero at p = 0, and returning early avoids querying the surface
        // at zero pressure.
        if (pressure == 0.0)
        {
            return 0.0;
        }

        var point = surface.At(pressure);
        return 2.0 * pressure / (point.Viscosity * point.ZFactor);
    }
}
