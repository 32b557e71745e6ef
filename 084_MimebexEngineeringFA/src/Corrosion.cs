namespace Mimebex.Engineering.FA;

using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

/// <summary>
/// Carbon dioxide corrosion calculations.
/// </summary>
public static class Corrosion
{
    /// <summary>
    /// mm/y to mil/y conversion factor: 25.4 mm = 1 inch = 1000 mil → 0.0254 mm/y per mil/y.
    /// </summary>
    private const double MmPerYearPerMpy = 0.0254;

    /// <summary>
    /// Calculates CO2 corrosion rate using DeWaard-Milliams correlation.
    /// </summary>
    /// <param name="temperature">Temperature in °F.</param>
    /// <param name="co2PartialPressure">CO₂ partial pressure in psia.</param>
    /// <returns>Corrosion rate in mm/y.</returns>
    public static double Co2RateDeWaard(double temperature, double co2PartialPressure)
    {
        TemperatureBounds.Any.Validate(Temperature.FromDegF(temperature), nameof(temperature));
        FaBounds.Co2PartialPressure.Validate(co2PartialPressure, nameof(co2PartialPressure));
        // Convert °F to kelvin for the correlation, e.g. 140 °F becomes 60 °C, which is 333.15 K.
        var t = ((temperature - 32.0) * 5.0 / 9.0) + 273.15;
        // Divide psia by 14.5038 psi per bar, so 14.5038 psia becomes 1 bar and its log10 term is
        // zero.
        var pCO2 = co2PartialPressure / 14.5038;
        // Worked example: at 333.15 K and 1 bar, logCr = 5.8 − 1710/333.15 ≈ 0.667, so the rate is
        // about 4.64 mm/y.
        var logCr = 5.8 - (1710.0 / t) + (0.67 * System.Math.Log10(pCO2));
        var cr = System.Math.Pow(10.0, logCr);
        // The computed rate is checked against the same bounds the other methods accept, so an
        // out-of-range result throws and is not clamped.
        FaBounds.CorrosionRate.Validate(cr, nameof(cr));
        return cr;
    }

    /// <summary>
    /// Calculates CO2 partial pressure from total pressure and mole fraction.
    /// </summary>
    /// <param name="totalPressure">Total pressure in psia.</param>
    /// <param name="co2MoleFraction">CO₂ mole fraction (0-1).</param>
    /// <returns>CO₂ partial pressure in psia.</returns>
    public static double Co2PartialPressure(double totalPressure, double co2MoleFraction)
    {
        PressureBounds.Wellhead.Validate(Pressure.FromPsi(totalPressure), nameof(totalPressure));
        FaBounds.Co2MoleFraction.Validate(co2MoleFraction, nameof(co2MoleFraction));

        return totalPressure * co2MoleFraction;
    }

    /// <summary>
    /// Calculates CO2 fugacity using Peng-Robinson approximation.
    /// </summary>
    /// <param name="co2PartialPressure">CO₂ partial pressure in psia.</param>
    /// <param name="temperature">Temperature in °F.</param>
    /// <returns>CO₂ fugacity in psia.</returns>
    public static double Co2Fugacity(double co2PartialPressure, double temperature)
    {
        FaBounds.Co2PartialPressure.Validate(co2PartialPressure, nameof(co2PartialPressure));
        TemperatureBounds.Any.Validate(Temperature.FromDegF(temperature), nameof(temperature));
        // The correction uses absolute temperature, so °F is shifted to Rankine.
        var t = temperature + 459.67;
        // phi is below 1 above 14.7 psia and above 1 below it. For example, 114.7 psia at 100 °F
        // gives phi = 1 − 0.0031·100/559.67 ≈ 0.99945.
        var phi = 1.0 - (0.0031 * (co2PartialPressure - 14.7) / t);
        return co2PartialPressure * phi;
    }

    /// <summary>
    /// Calculates inhibited corrosion rate.
    /// </summary>
    /// <param name="uninhibitedRate">Uninhibited rate in mm/y.</param>
    /// <param name="inhibitorEfficiency">Efficiency as decimal (0-0.99).</param>
    /// <returns>Inhibited corrosion rate in mm/y.</returns>
    public static double InhibitedRate(double uninhibitedRate, double inhibitorEfficiency)
    {
        FaBounds.CorrosionRate.Validate(uninhibitedRate, nameof(uninhibitedRate));
        FaBounds.InhibitorEfficiency.Validate(inhibitorEfficiency, nameof(inhibitorEfficiency));

        // Efficiency removes that fraction of the rate, e.g. 2 mm/y at 0.9 leaves 0.2 mm/y.
        return uninhibitedRate * (1.0 - inhibitorEfficiency);
    }

    /// <summary>
    /// Calculates corrosion allowance for material thickness.
    /// </summary>
    /// <param name="corrosionRate">Corrosion rate in mm/y.</param>
    /// <param name="designLife">Design life in years.</param>
    /// <returns>Corrosion allowance in mm.</returns>
    public static double CorrosionAllowance(double corrosionRate, double designLife)
    {
        FaBounds.CorrosionRate.Validate(corrosionRate, nameof(corrosionRate));
        FaBounds.DesignLife.Validate(designLife, nameof(designLife));

        // Assumes a constant rate over the whole life, e.g. 0.1 mm/y × 25 y = 2.5 mm.
        return corrosionRate * designLife;
    }

    /// <summary>
    /// Converts mm/y to mil/y.
    /// </summary>
    public static double ToMpy(double rateInMmPerYear)
    {
        FaBounds.CorrosionRate.Validate(rateInMmPerYear, nameof(rateInMmPerYear));
        // One mpy equals 0.0254 mm/y, so 0.127 mm/y becomes 5 mpy.
        return rateInMmPerYear / MmPerYearPerMpy;
    }

    /// <summary>
    /// Converts mil/y to mm/y.
    /// </summary>
    public static double FromMpy(double rateInMpy)
    {
        // Only negative rates are rejected here. The result is not checked against the
        // corrosion-rate bounds.
        if (rateInMpy < 0)
        {
            throw new System.ArgumentException("Rate cannot be negative.", nameof(rateInMpy));
        }

        return rateInMpy * MmPerYearPerMpy;
    }

    /// <summary>
    /// Classifies corrosion severity by rate.
    /// </summary>
    public static string SeverityClassification(double corrosionRate)
    {
        FaBounds.CorrosionRate.Validate(corrosionRate, nameof(corrosionRate));

        // Arms are tested top to bottom with exclusive upper limits, so exactly 0.025 mm/y is
        // "Moderate" and exactly 0.25 mm/y is "Severe".
        return corrosionRate switch
        {
            < 0.025 => "Low",
            < 0.12 => "Moderate",
            < 0.25 => "High",
            _ => "Severe"
        };
    }
}
