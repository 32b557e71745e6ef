/*
 * Converts water saturation to Corey relative permeabilities and the aqueous water cut. Each
 * saturation is first normalized over the rock's mobile window and clamped to [0, 1], so values
 * outside the window pin to the endpoint permeabilities. DisplacementDesign evaluates WaterCut at
 * every sample of its tangent, oil-bank and recovery scans.
 */
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Fractional flow of the aqueous polymer phase using Corey water/oil relative permeability.
/// </summary>
public static class FractionalFlow
{
    public static double CoreyKrw(double waterSaturation, CoreyWaterOil rock)
    {
        ArgumentNullException.ThrowIfNull(rock);
        SaturationBounds.Water.Validate(waterSaturation, nameof(waterSaturation));
        // Example: connate 0.2, residual oil 0.2 and sw 0.5 give normalized 0.5, so krw =
        // KrwMax·0.5^WaterExponent.
        var normalized = NormalizedWater(waterSaturation, rock);
        if (normalized <= 0.0)
        {
            return 0.0;
        }

        if (normalized >= 1.0)
        {
            return rock.KrwMax;
        }

        return rock.KrwMax * Math.Pow(normalized, rock.WaterExponent);
    }

    public static double CoreyKro(double waterSaturation, CoreyWaterOil rock)
    {
        ArgumentNullException.ThrowIfNull(rock);
        SaturationBounds.Water.Validate(waterSaturation, nameof(waterSaturation));
        var normalized = NormalizedWater(waterSaturation, rock);
        if (normalized <= 0.0)
        {
            return rock.KroMax;
        }

        if (normalized >= 1.0)
        {
            return 0.0;
        }

        var oil = 1.0 - normalized;
        return rock.KroMax * Math.Pow(oil, rock.OilExponent);
    }

    /// <summary>
    /// Fractional flow of the aqueous phase Fw = 1 / (1 + (kro μw)/(krw μo)).
    /// </summary>
    public static double WaterCut(
        double waterSaturation,
        Viscosity aqueousViscosity,
        Viscosity oilViscosity,
        CoreyWaterOil rock)
    {
        ArgumentNullException.ThrowIfNull(rock);
        ViscosityBounds.Any.Validate(aqueousViscosity, nameof(aqueousViscosity));
        ViscosityBounds.Any.Validate(oilViscosity, nameof(oilViscosity));
        var krw = CoreyKrw(waterSaturation, rock);
        var kro = CoreyKro(waterSaturation, rock);
        // Zero water mobility gives zero cut, and this check runs before the kro check. Zero oil
        // mobility gives a cut of 1, which also keeps the formula below from dividing by zero.
        if (krw <= 0.0)
        {
            return 0.0;
        }

        if (kro <= 0.0)
        {
            return 1.0;
        }

        // Example: krw 0.1, kro 0.3, μw 1 cP and μo 10 cP give 1/(1 + 0.3/1) ≈ 0.77.
        return 1.0 / (1.0 + (kro * aqueousViscosity.CP) / (krw * oilViscosity.CP));
    }

    private static double NormalizedWater(double sw, CoreyWaterOil rock)
    {
        var denominator = rock.MobileSaturation;
        return Math.Clamp((sw - rock.ConnateWater) / denominator, 0.0, 1.0);
    }
}
