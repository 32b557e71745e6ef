using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Water viscosity calculators for temperatures (°F), pressures (psi).
/// </summary>
public static class WaterViscosity
{
    /// <summary>
    /// Pure/salty water viscosity at atmospheric pressure by McCain.
    /// </summary>
    /// <param name="T">Temperature [°F].</param>
    /// <param name="salinity">Salinity [GNaCl/L].</param>
    /// <returns>Water viscosity at atmospheric pressure [cp].</returns>
    public static Viscosity AtAtmosphericPressureByMcCain(Temperature T, Salinity salinity)
    {
        // These are the general temperature bounds, not the reservoir ones. T.DegF is raised to
        // the power b, so T must stay positive or Math.Pow returns NaN.
        TemperatureBounds.Any.Validate(T, nameof(T));
        SalinityBounds.Any.Validate(salinity, nameof(salinity));

        // From Chapter 19 Reservoir Fluid Properties:
        // Saturated Water Viscosity, cP at 1 atm, McCain et al., [eq 19.50]
        var p = salinity.Percent;
        var p2 = p * p;
        var p3 = p2 * p;
        var p4 = p3 * p;

        var a = 109.574 - 8.40564 * p + 0.313314 * p2 + 8.72213e-3 * p3;
        var b = -1.12166 + 2.63951e-2 * p - 6.79461e-4 * p2 - 5.47119e-5 * p3 + 1.55586e-6 * p4;
        var result = Viscosity.FromCP(a * System.Math.Pow(T.DegF, b));
        ViscosityBounds.Water.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Corrects the 1 atm viscosity Uw1 for pressure. The factor is 0.9994 at 0 psi and 0.9994 +
    /// 0.2015 + 0.0777 ≈ 1.279 at 5000 psi.
    /// </summary>
    public static Viscosity ByMcCain(Pressure P, Viscosity Uw1)
    {
        PressureBounds.Reservoir.Validate(P, nameof(P));
        ViscosityBounds.Water.Validate(Uw1, nameof(Uw1));

        // From Chapter 19 Reservoir Fluid Properties:
        // Undersaturated Water Viscosity, cP, McCain et al., [eq 19.51]
        var result = Viscosity.FromCP(Uw1.CP * (0.9994 + 4.0295e-5 * P.Psi + 3.1062e-9 * P.Psi * P.Psi));
        ViscosityBounds.Water.Validate(result, nameof(result));
        return result;
    }
}
