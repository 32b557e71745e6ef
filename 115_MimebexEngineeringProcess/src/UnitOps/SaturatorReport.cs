using Mimebex.Engineering.Core;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.UnitsOfMeasure;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>What the <see cref="Saturator"/> found with its feed.</summary>
public sealed record SaturatorReport : UnitReport
{
    /// <summary>What the outlet is.</summary>
    public SaturationOutcome Outcome { get; }

    /// <summary>The molar flow of water the gas carries at saturation.</summary>
    public double WaterMolarFlow { get; }

    /// <summary>The mole fraction of water in the outlet's vapour phase.</summary>
    public double WaterMoleFraction { get; }

    /// <summary>The molar flow of water added to reach saturation.</summary>
    public double WaterAdded { get; }

    /// <summary>The molar flow of free water taken from the feed — held as a condensate, not gas.</summary>
    public double FreeWaterRemoved { get; }

    /// <summary>The temperature the outlet was saturated at — the inlet's own temperature.</summary>
    public double SaturationTemperature { get; }

    /// <summary>The pressure the outlet was saturated at — the inlet's own pressure.</summary>
    public double SaturationPressure { get; }

    /// <summary>Builds one.</summary>
    public SaturatorReport(
        UnitResult result,
        SaturationOutcome outcome,
        double waterMolarFlow,
        double waterMoleFraction,
        double waterAdded,
        double freeWaterRemoved,
        double saturationTemperature,
        double saturationPressure)
        : base(result)
    {
        // Values are stored without checks. The saturator passes zeros for every water quantity
        // when saturation is undefined. It clamps WaterAdded at zero before it gets here.
        Outcome = outcome;
        WaterMolarFlow = waterMolarFlow;
        WaterMoleFraction = waterMoleFraction;
        WaterAdded = waterAdded;
        FreeWaterRemoved = freeWaterRemoved;
        // Temperature and pressure are copied from the feed unchanged, including when saturation
        // is undefined.
        SaturationTemperature = saturationTemperature;
        SaturationPressure = saturationPressure;
    }
}
