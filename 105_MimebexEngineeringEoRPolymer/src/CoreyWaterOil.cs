/*
 * Holds the Corey water/oil relative permeability inputs as an immutable object, and the
 * constructor checks every value before storing it. FractionalFlow reads these properties and
 * divides by MobileSaturation, so the constructor's rules keep that divisor positive.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Corey water/oil relative permeability parameters.
/// </summary>
public sealed class CoreyWaterOil
{
    public CoreyWaterOil(double connateWater, double residualOil, double krwMax, double kroMax, double waterExponent, double oilExponent)
    {
        SaturationBounds.Swc.Validate(connateWater, nameof(connateWater));
        SaturationBounds.Oil.Validate(residualOil, nameof(residualOil));
        RelPermBounds.Endpoint.Validate(krwMax, nameof(krwMax));
        RelPermBounds.Endpoint.Validate(kroMax, nameof(kroMax));
        ExponentBounds.Corey.Validate(waterExponent, nameof(waterExponent));
        ExponentBounds.Corey.Validate(oilExponent, nameof(oilExponent));

        // Requires a positive mobile window. For example, connate water 0.2 and residual oil 0.3
        // leave MobileSaturation 0.5, while a sum of 1.0 or more would make that divisor zero or
        // negative.
        if (connateWater + residualOil >= 1.0)
        {
            throw new ArgumentOutOfRangeException(nameof(residualOil), residualOil, "Connate water plus residual oil must leave a mobile saturation window.");
        }
        // Requires strictly positive endpoints, whatever the endpoint bounds check accepts.
        if (krwMax <= 0.0 || kroMax <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(krwMax), "Corey endpoints krwMax and kroMax must be positive.");
        }

        ConnateWater = connateWater;
        ResidualOil = residualOil;
        KrwMax = krwMax;
        KroMax = kroMax;
        WaterExponent = waterExponent;
        OilExponent = oilExponent;
    }

    public double ConnateWater { get; }

    public double ResidualOil { get; }

    public double KrwMax { get; }

    public double KroMax { get; }

    public double WaterExponent { get; }

    public double OilExponent { get; }

    public double MobileSaturation => 1.0 - ConnateWater - ResidualOil;
}
