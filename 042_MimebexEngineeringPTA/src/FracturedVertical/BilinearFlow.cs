using MathNet.Numerics;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Models;

namespace Mimebex.Engineering.PTA.FracturedVertical;

/// <summary>
/// Bilinear flow of a finite-conductivity fracture: the early-time asymptote of the
/// vertical-fracture family, expressed through the dimensionless fracture conductivity <c>Fcd</c>.
/// </summary>
public static class BilinearFlow
{
    /// <summary>
    /// Bilinear window boundary: the asymptote holds up to <c>tDxf = 0.1/Fcd^2</c>.
    /// </summary>
    public const double WindowTdxfFcdSquared = 0.1;

    /// <summary>
    /// The bilinear-flow line <c>pwD = (π/(Γ(5/4)·√2)) · tDxf^0.25 /
    /// √Fcd</c>. Valid below <see cref="WindowTdxfFcdSquared"/>.
    /// </summary>
    public static double Pwd(double tDxf, double fcd)
    {
        PtaDimensionlessBounds.TimePositive.Validate(tDxf, nameof(tDxf));
        FracturedVerticalParameters.ValidateFcd(fcd);

        // The coefficient is about 2.45, since Γ(1.25) ≈ 0.9064.
        return CincoLeyCoefficient * Math.Pow(tDxf, 0.25) / Math.Sqrt(fcd);
    }

    /// <summary>
    /// Upper end of the bilinear-flow window in dimensionless time, <c>0.1/Fcd^2</c>.
    /// </summary>
    public static double WindowTdxf(double fcd)
    {
        FracturedVerticalParameters.ValidateFcd(fcd);

        // Example: Fcd = 10 gives 0.1/100 = 0.001.
        return WindowTdxfFcdSquared / (fcd * fcd);
    }

    /// <summary>Whether <paramref name="tDxf"/> is inside the bilinear-flow window.</summary>
    public static bool IsWithinWindow(double tDxf, double fcd)
    {
        PtaDimensionlessBounds.TimePositive.Validate(tDxf, nameof(tDxf));

        // The window end is inclusive.
        return tDxf <= WindowTdxf(fcd);
    }

    /// <summary>
    /// Bilinear pressure drop in field units. Time is in hours; returns zero at time zero.
    /// The dimensionless time is <c>tDxf = 0.0002637 k t/(φ μ ct xf²)</c>.
    /// </summary>
    public static double PressureDrop(double time, double q, Fluid fluid, Reservoir reservoir, double xf, double fcd)
    {
        ArgumentNullException.ThrowIfNull(fluid);
        ArgumentNullException.ThrowIfNull(reservoir);

        TimeBounds.Hours.Validate(time, nameof(time));

        // This returns before any reservoir or fluid check, so invalid properties pass unnoticed
        // at time zero.
        if (time == 0)
        {
            return 0;
        }

        PermeabilityBounds.Positive.Validate(reservoir.K, "reservoir.K");
        PorosityBounds.Positive.Validate(reservoir.Porosity, "reservoir.Porosity");
        ReservoirLengthBounds.FormationThicknessPositive.Validate(reservoir.H, "reservoir.H");
        CompressibilityBounds.Any.Validate(reservoir.Ct, "reservoir.Ct");
        PtaFluidBounds.Viscosity.Validate(fluid.Ul, "fluid.Ul");
        FvfBounds.Oil.Validate(fluid.B, "fluid.B");
        ReservoirLengthBounds.DistancePositive.Validate(xf, nameof(xf));
        FracturedVerticalParameters.ValidateFcd(fcd);

        // tDxf scales with 1/xf². Doubling xf cuts tDxf by four and pwD by √2.
        var td = 0.0002637 * reservoir.K * time / (reservoir.Porosity * fluid.Ul * reservoir.Ct * xf * xf);

        // Converts pwD to psi with the oil field-unit group 141.2 q B μ/(k h).
        return Pwd(td, fcd) * (141.2 * q * fluid.B * fluid.Ul) / (reservoir.K * reservoir.H);
    }

    /// <summary>
    /// Bilinear-flow coefficient <c>π/(Γ(1.25)·√2)</c>.
    /// </summary>
    public static double CincoLeyCoefficient { get; } = Math.PI / (SpecialFunctions.Gamma(1.25) * Math.Sqrt(2.0));
}
