/*
 * Computes the minimum gas velocity below which a well is treated as liquid loading, and the gas
 * rate that matches that velocity. CriticalRate validates the operating inputs and then calls
 * CriticalVelocity. It scales the returned velocity by pressure and flow area, and divides by
 * temperature and Z-factor. CriticalVelocity validates the fluid inputs itself, so both entry
 * points reject the same fluid data.
 */
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.VFP.Loading;

/// <summary>Critical gas velocity and stable-surface-film flow rate for liquid loading.</summary>
public static class LiquidLoading
{
    private const double ColemanCoefficient = 1.593;
    private const double TurnerUplift       = 1.2;
    private const double TurnerCoefficient  = 1.9116;   // 1.593 * 1.2
    private const double CriticalRateConstant = 3.06;

    /// <summary>Critical gas velocity Vc for stable liquid film, by the Turner or Coleman correlation.</summary>
    public static Velocity CriticalVelocity(
        LiquidLoadingCorrelation correlation,
        Density liquidDensity,
        Density gasDensity,
        InterfacialTension surfaceTension)
    {
        DensityBounds.Any.Validate(liquidDensity, nameof(liquidDensity));
        DensityBounds.Gas.Validate(gasDensity, nameof(gasDensity));
        InterfacialTensionBounds.Any.Validate(surfaceTension, nameof(surfaceTension));

        // Equal densities would make the density-difference term zero, giving a zero velocity. A
        // heavier gas would raise a negative number to the 0.25 power, which Math.Pow returns as
        // NaN.
        if (liquidDensity.LbPerFt3 <= gasDensity.LbPerFt3)
        {
            throw new ArgumentOutOfRangeException(
                nameof(liquidDensity), liquidDensity.LbPerFt3,
                "Liquid Density must exceed Gas Density. Got: " +
                $"liquid {liquidDensity.LbPerFt3} lbm/ft3, gas {gasDensity.LbPerFt3} lbm/ft3.");
        }

        // An enum value with no case here, such as one cast from an out-of-range integer, throws
        // instead of falling back to a coefficient.
        double prefactor = correlation switch
        {
            LiquidLoadingCorrelation.Turner  => TurnerCoefficient,
            LiquidLoadingCorrelation.Coleman => ColemanCoefficient,
            _ => throw new ArgumentOutOfRangeException(
                     nameof(correlation), correlation, "Unknown Liquid Loading Correlation. Got: " + correlation)
        };

        // Units are ft/s from lbm/ft3 and dynes/cm. Example: sigma 16, liquid 82, gas 1 gives 2 *
        // 3 / 1 = 6, so Coleman yields 9.558 ft/s and Turner yields 11.4696 ft/s.
        double velocity = prefactor * Math.Pow(surfaceTension.DynesPerCm, 0.25) *
                          Math.Pow(liquidDensity.LbPerFt3 - gasDensity.LbPerFt3, 0.25) /
                          Math.Sqrt(gasDensity.LbPerFt3);

        return Velocity.FromFtPerS(velocity);
    }

    /// <summary>Critical gas flow rate q_c = 3.06 * p * V_c * A / (T * Z).</summary>
    public static FlowRate CriticalRate(
        LiquidLoadingCorrelation correlation,
        Density liquidDensity,
        Density gasDensity,
        InterfacialTension surfaceTension,
        Pressure pressure,
        Temperature temperature,
        Length innerDiameter,
        GasCompressibilityFactor zFactor)
    {
        PressureBounds.Wellhead.Validate(pressure, nameof(pressure));
        TemperatureBounds.Any.Validate(temperature, nameof(temperature));
        TemperatureBounds.AnyRankine.Validate(temperature, nameof(temperature));
        ZFactorBounds.Gas.Validate(zFactor.Dmnl, "zFactor.Dmnl");
        LengthBounds.Diameter.Validate(innerDiameter, nameof(innerDiameter));

        var velocity = CriticalVelocity(correlation, liquidDensity, gasDensity, surfaceTension);

        double diameterFt = innerDiameter.Feet;
        // A 0.25 ft bore gives about 0.0491 ft2.
        double areaFt2 = Math.PI / 4.0 * diameterFt * diameterFt;

        // Temperature enters in degrees Rankine, and the quotient is read as MMscf/D.
        double usedSoFar = CriticalRateConstant * pressure.Psi * velocity.FtPerS * areaFt2 /
                           (temperature.DegR * zFactor.Dmnl);
        return FlowRate.FromMmscfPerD(usedSoFar);
    }
}

public sealed record VlpMinimum(
    FlowRate GasRate,
    Pressure InletPressure,
    FlowRate LowerRate,
    FlowRate UpperRate);
