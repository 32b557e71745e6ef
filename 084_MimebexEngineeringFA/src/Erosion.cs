namespace Mimebex.Engineering.FA;

using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

/// <summary>
/// Erosional velocity calculations per API 14E.
/// </summary>
public static class Erosion
{
    /// <summary>
    /// Default C factor for clean service.
    /// </summary>
    public const double DefaultCFactorClean = 100.0;

    /// <summary>
    /// Conservative C factor for transient/intermittent service.
    /// </summary>
    public const double ConservativeCFactor = 125.0;

    /// <summary>
    /// Maximum C factor for very clean, non-corrosive service.
    /// </summary>
    public const double MaximumCFactorClean = 150.0;

    /// <summary>
    /// Calculates erosional velocity per API 14E.
    /// </summary>
    /// <param name="mixtureDensity">Mixture density in lb/ft³.</param>
    /// <param name="cFactor">Erosional constant (default 100).</param>
    /// <returns>Erosional velocity in ft/s.</returns>
    public static double ErosionalVelocityApi14E(double mixtureDensity, double cFactor = DefaultCFactorClean)
    {
        FaBounds.MixtureDensity.Validate(mixtureDensity, nameof(mixtureDensity));
        FaBounds.CFactor.Validate(cFactor, nameof(cFactor));
        // V = C/√ρ, e.g. C = 100 at 25 lb/ft³ gives 20 ft/s. A larger C allows a higher velocity.
        return cFactor / System.Math.Sqrt(mixtureDensity);
    }

    /// <summary>
    /// Calculates mixture density from component densities.
    /// </summary>
    /// <param name="liquidDensity">Liquid density in lb/ft³.</param>
    /// <param name="gasDensity">Gas density in lb/ft³.</param>
    /// <param name="gasVoidFraction">Gas void fraction (0-1).</param>
    /// <returns>Mixture density in lb/ft³.</returns>
    public static double MixtureDensity(double liquidDensity, double gasDensity, double gasVoidFraction)
    {
        DensityBounds.Oil.Validate(Density.FromLbPerFt3(liquidDensity), nameof(liquidDensity));
        DensityBounds.Gas.Validate(Density.FromLbPerFt3(gasDensity), nameof(gasDensity));
        FaBounds.GasVoidFraction.Validate(gasVoidFraction, nameof(gasVoidFraction));

        // Linear weighting by void fraction, e.g. 50 lb/ft³ liquid, 5 lb/ft³ gas and 0.6 voids
        // give 20 + 3 = 23 lb/ft³.
        var rhoM = (liquidDensity * (1.0 - gasVoidFraction)) + (gasDensity * gasVoidFraction);
        // The mixture is re-checked so the result can be passed straight to
        // ErosionalVelocityApi14E without being rejected there.
        FaBounds.MixtureDensity.Validate(rhoM, nameof(rhoM));
        return rhoM;
    }

    /// <summary>
    /// Calculates mixture velocity in pipe.
    /// </summary>
    /// <param name="gasVolumetricRate">Gas rate at flowing conditions in ft³/s.</param>
    /// <param name="liquidVolumetricRate">Liquid rate at flowing conditions in ft³/s.</param>
    /// <param name="pipeInternalDiameter">Pipe internal diameter in inches.</param>
    /// <returns>Mixture velocity in ft/s.</returns>
    public static double MixtureVelocity(
        double gasVolumetricRate,
        double liquidVolumetricRate,
        double pipeInternalDiameter)
    {
        FaBounds.VolumetricRate.Validate(gasVolumetricRate, nameof(gasVolumetricRate));
        FaBounds.VolumetricRate.Validate(liquidVolumetricRate, nameof(liquidVolumetricRate));
        LengthBounds.Diameter.Validate(Length.FromInches(pipeInternalDiameter), nameof(pipeInternalDiameter));

        // The area below is a divisor, so a zero diameter is rejected here whatever range the
        // diameter bounds permit.
        if (pipeInternalDiameter <= 0)
        {
            throw new System.ArgumentException("Pipe diameter must be positive.", nameof(pipeInternalDiameter));
        }

        // Inches are converted to feet before squaring, e.g. 6 in becomes 0.5 ft, which gives an
        // area of about 0.19635 ft².
        var area = (System.Math.PI / 4.0) * System.Math.Pow(pipeInternalDiameter / 12.0, 2.0);
        return (gasVolumetricRate + liquidVolumetricRate) / area;
    }

    /// <summary>
    /// Calculates erosion ratio (actual/erosional velocity).
    /// </summary>
    public static double ErosionRatio(double actualVelocity, double erosionalVelocity)
    {
        // Zero velocity is allowed and gives a ratio of 0.
        if (actualVelocity < 0)
        {
            throw new System.ArgumentException("Actual velocity cannot be negative.", nameof(actualVelocity));
        }

        // A zero erosional velocity would divide by zero.
        if (erosionalVelocity <= 0)
        {
            throw new System.ArgumentException("Erosional velocity must be positive.", nameof(erosionalVelocity));
        }

        return actualVelocity / erosionalVelocity;
    }

    /// <summary>
    /// Classifies erosion risk based on erosion ratio.
    /// </summary>
    public static string RiskClassification(double erosionRatio)
    {
        if (erosionRatio < 0)
        {
            throw new System.ArgumentException("Erosion ratio cannot be negative.", nameof(erosionRatio));
        }

        // Upper limits are exclusive, so a ratio of exactly 1.0, meaning velocity at the erosional
        // limit, falls in the redesign band.
        return erosionRatio switch
        {
            < 0.5 => "Low Risk",
            < 0.8 => "Acceptable",
            < 1.0 => "Monitor",
            _ => "High Risk - Redesign Required"
        };
    }

    /// <summary>
    /// Gets recommended C factor based on service conditions.
    /// </summary>
    public static double RecommendedCFactor(bool hasSolids, bool isContinuousService, bool hasCorrosiveEnvironment)
    {
        // Start at 75 with solids or 100 without, add 25 for intermittent service and subtract 25
        // for a corrosive environment. Results span 50 to 125.
        var c = hasSolids ? 75.0 : DefaultCFactorClean;
        if (!isContinuousService)
        {
            c += 25.0;
        }

        if (hasCorrosiveEnvironment)
        {
            c -= 25.0;
        }

        // The CFactor bounds decide whether the extreme combinations are accepted. A rejected
        // value throws and is not clamped.
        FaBounds.CFactor.Validate(c, nameof(c));
        return c;
    }

    /// <summary>
    /// Calculates minimum pipe internal diameter.
    /// </summary>
    /// <param name="totalVolumetricRate">Total rate at flowing conditions in ft³/s.</param>
    /// <param name="erosionalVelocity">Erosional velocity in ft/s.</param>
    /// <returns>Minimum internal diameter in inches.</returns>
    public static double MinimumPipeDiameter(double totalVolumetricRate, double erosionalVelocity)
    {
        FaBounds.VolumetricRate.Validate(totalVolumetricRate, nameof(totalVolumetricRate));
        // The bounds check alone is not relied on to exclude zero. A zero rate would give a zero
        // diameter.
        if (totalVolumetricRate <= 0)
        {
            throw new System.ArgumentException("Volumetric rate must be positive.", nameof(totalVolumetricRate));
        }

        // Only positivity is checked here, because the velocity is a divisor.
        if (erosionalVelocity <= 0)
        {
            throw new System.ArgumentException("Erosional velocity must be positive.", nameof(erosionalVelocity));
        }

        // This solves the MixtureVelocity relation for area (A = Q/V), then takes D = √(4A/π) in
        // feet and converts to inches. For example, A = 0.19635 ft² gives 0.5 ft, which is 6 in.
        var requiredArea = totalVolumetricRate / erosionalVelocity;
        var diameterFt = System.Math.Sqrt(4.0 * requiredArea / System.Math.PI);
        return diameterFt * 12.0;
    }
}
