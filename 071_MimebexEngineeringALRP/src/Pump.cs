/*
 * Covers the downhole side of a rod pump: theoretical displacement from plunger area or diameter,
 * fillage and the production it allows, effective stroke after stretch and overtravel, pump intake
 * and submergence pressures, and net lift. The outputs chain into one another. PlungerOvertravel
 * and a stretch value feed EffectiveStrokeLength, whose result becomes the effectiveStroke of
 * Displacement, and that displacement then feeds Fillage or EffectiveDisplacement. Each method is
 * a stateless calculation that throws ArgumentException for inputs outside its accepted range.
 */
using System;

namespace Mimebex.Engineering.AL.RP;

/// <summary>
/// Downhole pump performance.
/// </summary>
public static class Pump
{
    /// <summary>
    /// Displacement constant 1440 / (231 × 42): converts in³ per minute to bbl/day.
    /// </summary>
    public const double DisplacementConstant = 0.14842300556586271;

    /// <summary>Theoretical displacement (bbl/day) = DisplacementConstant × A_plunger × ES × SPM.</summary>
    public static double Displacement(double plungerArea, double effectiveStroke, double pumpingSpeed)
    {
        if (plungerArea <= 0) throw new ArgumentException("Plunger area must be positive.", nameof(plungerArea));
        if (effectiveStroke <= 0) throw new ArgumentException("Effective stroke must be positive.", nameof(effectiveStroke));
        if (pumpingSpeed <= 0) throw new ArgumentException("Pumping speed must be positive.", nameof(pumpingSpeed));

        // Example: area 3.1416, effective stroke 100 and speed 10 give about 0.14842 × 3.1416 ×
        // 1000 ≈ 466.3.
        return DisplacementConstant * plungerArea * effectiveStroke * pumpingSpeed;
    }

    public static double DisplacementFromDiameter(double plungerDiameter, double effectiveStroke, double pumpingSpeed)
    {
        if (plungerDiameter <= 0) throw new ArgumentException("Plunger diameter must be positive.", nameof(plungerDiameter));
        // Only the diameter's sign is checked here; the stroke and speed checks happen inside
        // Displacement. A diameter of 2 gives area π ≈ 3.1416.
        double area = Math.PI / 4.0 * plungerDiameter * plungerDiameter;
        return Displacement(area, effectiveStroke, pumpingSpeed);
    }

    /// <summary>Fillage-adjusted production (bbl/day) from theoretical displacement.</summary>
    public static double EffectiveDisplacement(double theoreticalDisplacement, double fillage)
    {
        if (theoreticalDisplacement <= 0) throw new ArgumentException("Theoretical displacement must be positive.", nameof(theoreticalDisplacement));
        // Both 0 and 1 are accepted. A fillage of 0 returns zero production even though the
        // displacement itself must be positive.
        if (fillage is < 0 or > 1) throw new ArgumentException("Fillage must be between 0 and 1.", nameof(fillage));

        return theoreticalDisplacement * fillage;
    }

    /// <summary>
    /// Fillage from actual produced liquid and theoretical displacement, capped at unity.
    /// </summary>
    public static double Fillage(double actualProduction, double theoreticalDisplacement)
    {
        if (actualProduction < 0) throw new ArgumentException("Actual production cannot be negative.", nameof(actualProduction));
        if (theoreticalDisplacement <= 0) throw new ArgumentException("Theoretical displacement must be positive.", nameof(theoreticalDisplacement));
        // The ratio is clipped, so output above theoretical never shows as more than 1. For
        // example 500 against 466.3 gives 1.07, which is reported as 1.0. Zero production gives 0.
        return Math.Min(actualProduction / theoreticalDisplacement, 1.0);
    }

    /// <summary>Volumetric efficiency. Present as a thin shim over <see cref="Fillage"/> for
    /// callers that already use the volumetric-efficiency terminology.</summary>
    public static double VolumetricEfficiency(double actualProduction, double theoreticalDisplacement)
        => Fillage(actualProduction, theoreticalDisplacement);

    /// <summary>Effective stroke length (inches) = surface stroke + plunger overtravel − (tubing + rod stretch).</summary>
    public static double EffectiveStrokeLength(double surfaceStroke, double rodStretch, double tubingStretch = 0.0, double plungerOvertravel = 0.0)
    {
        if (surfaceStroke <= 0) throw new ArgumentException("Surface stroke must be positive.", nameof(surfaceStroke));
        if (rodStretch < 0) throw new ArgumentException("Rod stretch cannot be negative.", nameof(rodStretch));
        if (tubingStretch < 0) throw new ArgumentException("Tubing stretch cannot be negative.", nameof(tubingStretch));
        if (plungerOvertravel < 0) throw new ArgumentException("Plunger overtravel cannot be negative.", nameof(plungerOvertravel));

        // Example: stroke 100, overtravel 2, tubing stretch 1 and rod stretch 8 give 93. The sum
        // is only checked afterwards, so the individual terms may be large as long as the result
        // stays positive. A failure names rodStretch even when tubing stretch causes it.
        double effectiveStroke = surfaceStroke + plungerOvertravel - (tubingStretch + rodStretch);
        if (effectiveStroke <= 0)
            throw new ArgumentException(
                "Rod and tubing stretch exceed the surface stroke plus overtravel; the effective stroke is non-positive.",
                nameof(rodStretch));
        return effectiveStroke;
    }

    /// <summary>Plunger overtravel (inches). SurfaceStroke in inches, RodLength in feet, pumping speed in SPM.</summary>
    public static double PlungerOvertravel(double surfaceStroke, double rodLength, double pumpingSpeed)
    {
        if (surfaceStroke <= 0) throw new ArgumentException("Surface stroke must be positive.", nameof(surfaceStroke));
        if (rodLength <= 0) throw new ArgumentException("Rod length must be positive.", nameof(rodLength));
        if (pumpingSpeed <= 0) throw new ArgumentException("Pumping speed must be positive.", nameof(pumpingSpeed));

        // Grows with the square of both rod length and speed. Stroke 100, rod length 5000 and
        // speed 10 give 0.000579 × 100 × 5000² × 10² / 30000000 ≈ 4.83.
        return (0.000579 * surfaceStroke * rodLength * rodLength * pumpingSpeed * pumpingSpeed) / 30000000.0;
    }

    public static double SubmergencePressure(double submergence, double fluidGradient)
    {
        if (submergence < 0) throw new ArgumentException("Submergence cannot be negative.", nameof(submergence));
        if (fluidGradient <= 0) throw new ArgumentException("Fluid gradient must be positive.", nameof(fluidGradient));
        // Zero submergence is allowed and yields zero pressure.
        return submergence * fluidGradient;
    }

    public static double IntakePressure(double bottomholePressure, double submergencePressure)
    {
        if (bottomholePressure <= 0) throw new ArgumentException("Bottomhole pressure must be positive.", nameof(bottomholePressure));
        if (submergencePressure < 0) throw new ArgumentException("Submergence pressure cannot be negative.", nameof(submergencePressure));
        // Clamped at zero rather than rejected when submergence pressure exceeds bottomhole
        // pressure; for example 500 − 800 returns 0.
        return Math.Max(bottomholePressure - submergencePressure, 0.0);
    }

    /// <summary>Net lift = D + P_tubing / (0.433 × γ_l).</summary>
    public static double NetLift(double fluidLevel, double tubingPressure, double liquidSpecificGravity)
    {
        if (fluidLevel < 0) throw new ArgumentException("Fluid level cannot be negative.", nameof(fluidLevel));
        if (tubingPressure < 0) throw new ArgumentException("Tubing pressure cannot be negative.", nameof(tubingPressure));
        if (liquidSpecificGravity <= 0) throw new ArgumentException("Liquid specific gravity must be positive.", nameof(liquidSpecificGravity));

        // Example: fluid level 4000, tubing pressure 100 and SG 1 give 4000 + 100 / 0.433 ≈
        // 4230.9.
        return fluidLevel + tubingPressure / (0.433 * liquidSpecificGravity);
    }
}
