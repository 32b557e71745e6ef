/*
 * Computes polished-rod loads for a sucker-rod string in two families. The dead-weight forms
 * combine buoyant rod weight, fluid load and optional F1/Skr, F2/Skr factors. The Mills forms work
 * from rod weight in air, fluid specific gravity and acceleration factors.
 * MillsAccelerationFactorF1 and F2 build those factors from stroke length, pumping speed and
 * crank-to-pitman ratio, and PumpingUnitGeometry swaps which motion term goes to each stroke.
 * MaximumPumpingSpeed solves the F2 formula backwards for speed. The class holds only constants,
 * so calls share no state and need no order; rejected inputs raise ArgumentException or a subtype
 * of it.
 */
using System;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.AL.RP;

/// <summary>
/// Sucker rod string loads.
/// </summary>
public static class Load
{
    /// <summary>
    /// Divisor of the Mills acceleration factors.
    /// </summary>
    private const double AccelerationDivisor = 70471.2;

    /// <summary>
    /// Used only in the ratio SG × WaterWeightDensity / SteelWeightDensity in the Mills methods;
    /// for SG 1 that removes about 0.1273 of the rod weight in air.
    /// </summary>
    private const double WaterWeightDensity = 62.4;
    private const double SteelWeightDensity = 490.0;

    /// <summary>
    /// Plain product of the three inputs, so a zero fluid level gives zero load; for example area
    /// 2, level 5000 and gradient 0.4 give 4000.
    /// </summary>
    public static double FluidLoad(double plungerArea, double fluidLevel, double fluidGradient)
    {
        if (plungerArea <= 0)
            throw new ArgumentException("Plunger area must be positive.", nameof(plungerArea));
        if (fluidLevel < 0)
            throw new ArgumentException("Fluid level cannot be negative.", nameof(fluidLevel));
        if (fluidGradient <= 0)
            throw new ArgumentException("Fluid gradient must be positive.", nameof(fluidGradient));

        return plungerArea * fluidLevel * fluidGradient;
    }

    /// <summary>PPRL = WbT + F1/Skr × Skr.</summary>
    public static double PeakPolishedRodLoad(double buoyantRodWeight, double F1_over_Skr, double Skr)
    {
        // Both the F1/Skr factor and the summed load are checked by RodPumpBounds, the load under
        // the name "pprl". Example: 5000 + 0.3 × 10000 = 8000.
        if (buoyantRodWeight <= 0) throw new ArgumentException("Buoyant rod weight must be positive.", nameof(buoyantRodWeight));
        if (Skr <= 0) throw new ArgumentException("Skr must be positive.", nameof(Skr));

        RodPumpBounds.FactorF1OverSkr.Validate(F1_over_Skr, nameof(F1_over_Skr));

        double peakLoad = buoyantRodWeight + F1_over_Skr * Skr;
        RodPumpBounds.RodLoad.Validate(peakLoad, "pprl");
        return peakLoad;
    }

    /// <summary>MPRL = WbT − F2/Skr × Skr.</summary>
    public static double MinimumPolishedRodLoad(double buoyantRodWeight, double F2_over_Skr, double Skr)
    {
        if (buoyantRodWeight <= 0) throw new ArgumentException("Buoyant rod weight must be positive.", nameof(buoyantRodWeight));
        if (Skr <= 0) throw new ArgumentException("Skr must be positive.", nameof(Skr));

        RodPumpBounds.FactorF2OverSkr.Validate(F2_over_Skr, nameof(F2_over_Skr));

        // Zero is accepted but a negative result throws, naming F2_over_Skr. Example: 5000 − 0.3 ×
        // 10000 = 2000; with Skr 20000 the result would be −1000 and is rejected.
        double minLoad = buoyantRodWeight - F2_over_Skr * Skr;
        if (minLoad < 0)
            throw new ArgumentException(
                "MPRL would be negative; the rod string would be in compression.", nameof(F2_over_Skr));
        return minLoad;
    }

    /// <summary>PPRL = Wfb + Fl (dead-weight payload).</summary>
    public static double PeakPolishedRodLoadSimplified(double buoyantRodWeight, double fluidLoad)
    {
        // No acceleration term, so a zero fluid load returns exactly what
        // MinimumPolishedRodLoadSimplified returns for the same weight.
        if (buoyantRodWeight <= 0) throw new ArgumentException("Buoyant rod weight must be positive.", nameof(buoyantRodWeight));
        if (fluidLoad < 0) throw new ArgumentException("Fluid load cannot be negative.", nameof(fluidLoad));
        return buoyantRodWeight + fluidLoad;
    }

    /// <summary>MPRL = Wfb.</summary>
    public static double MinimumPolishedRodLoadSimplified(double buoyantRodWeight)
    {
        if (buoyantRodWeight <= 0) throw new ArgumentException("Buoyant rod weight must be positive.", nameof(buoyantRodWeight));
        return buoyantRodWeight;
    }

    /// <summary>
    /// Only the order of the two loads is checked: equal loads give zero and the signs of the
    /// inputs are not examined.
    /// </summary>
    public static double LoadRange(double pprl, double mprl)
    {
        if (pprl < mprl)
            throw new ArgumentException("PPRL must be >= MPRL.", nameof(pprl));
        return pprl - mprl;
    }

    /// <summary>
    /// Requiring the ratio below 1 keeps 1 − ratio strictly positive, so both motion terms stay
    /// above zero. The negated range test also rejects NaN, since every comparison with NaN is
    /// false.
    /// </summary>
    private static void ValidateMillsMotion(double strokeLength, double pumpingSpeed, double crankToPitmanRatio)
    {
        if (strokeLength <= 0) throw new ArgumentException("Stroke length must be positive.", nameof(strokeLength));
        if (pumpingSpeed <= 0) throw new ArgumentException("Pumping speed must be positive.", nameof(pumpingSpeed));
        if (!(crankToPitmanRatio >= 0 && crankToPitmanRatio < 1.0))
            throw new ArgumentException("Crank-to-pitman ratio must be in [0, 1).", nameof(crankToPitmanRatio));
    }

    /// <summary>Motion term of the upstroke acceleration for the geometry; the air-balanced unit reverses the conventional roles.</summary>
    private static double UpstrokeMotionFactor(double crankToPitmanRatio, PumpingUnitGeometry geometry) => geometry switch
    {
        PumpingUnitGeometry.Conventional => 1.0 + crankToPitmanRatio,
        PumpingUnitGeometry.AirBalanced  => 1.0 - crankToPitmanRatio,
        _ => throw UnknownGeometry(geometry)
    };

    /// <summary>Motion term of the downstroke acceleration for the geometry.</summary>
    private static double DownstrokeMotionFactor(double crankToPitmanRatio, PumpingUnitGeometry geometry) => geometry switch
    {
        PumpingUnitGeometry.Conventional => 1.0 - crankToPitmanRatio,
        PumpingUnitGeometry.AirBalanced  => 1.0 + crankToPitmanRatio,
        _ => throw UnknownGeometry(geometry)
    };

    /// <summary>
    /// Returned rather than thrown so both switch expressions can throw it; it is reached when an
    /// integer outside the two defined values is cast to the enum.
    /// </summary>
    private static ArgumentOutOfRangeException UnknownGeometry(PumpingUnitGeometry geometry) =>
        new(nameof(geometry), geometry, "Pumping unit geometry must be Conventional or AirBalanced.");

    /// <summary>
    /// Example, conventional unit: stroke 100, speed 10, ratio 0.25 give 100 × 10² × 1.25 / 70471.2
    /// ≈ 0.1774. Speed enters squared, so doubling it quadruples the factor.
    /// </summary>
    public static double MillsAccelerationFactorF1(
        double strokeLength, double pumpingSpeed, double crankToPitmanRatio,
        PumpingUnitGeometry geometry = PumpingUnitGeometry.Conventional)
    {
        ValidateMillsMotion(strokeLength, pumpingSpeed, crankToPitmanRatio);
        return strokeLength * pumpingSpeed * pumpingSpeed * UpstrokeMotionFactor(crankToPitmanRatio, geometry) / AccelerationDivisor;
    }

    /// <summary>
    /// Same inputs as the F1 example give 100 × 10² × 0.75 / 70471.2 ≈ 0.1064. For AirBalanced the
    /// two motion terms trade places, so F2 would be ≈ 0.1774.
    /// </summary>
    public static double MillsAccelerationFactorF2(
        double strokeLength, double pumpingSpeed, double crankToPitmanRatio,
        PumpingUnitGeometry geometry = PumpingUnitGeometry.Conventional)
    {
        ValidateMillsMotion(strokeLength, pumpingSpeed, crankToPitmanRatio);
        return strokeLength * pumpingSpeed * pumpingSpeed * DownstrokeMotionFactor(crankToPitmanRatio, geometry) / AccelerationDivisor;
    }

    /// <summary>
    /// Peak Polished Rod Load in the Mills form; the rod weight in air is reduced by the
    /// buoyancy of the fluid.
    /// </summary>
    public static double MillsPeakPolishedRodLoad(
        double fluidLoad,
        double rodWeightInAir,
        double fluidSpecificGravity,
        double accelerationFactorF1)
    {
        if (fluidLoad < 0) throw new ArgumentException("Fluid load cannot be negative.", nameof(fluidLoad));
        if (rodWeightInAir <= 0) throw new ArgumentException("Rod weight in air must be positive.", nameof(rodWeightInAir));
        if (fluidSpecificGravity <= 0) throw new ArgumentException("Fluid specific gravity must be positive.", nameof(fluidSpecificGravity));
        if (accelerationFactorF1 < 0) throw new ArgumentException("Acceleration factor F1 cannot be negative.", nameof(accelerationFactorF1));

        // Example: rod weight 10000, SG 1, fluid load 5000, F1 0.2. The correction is 1 × 62.4 ×
        // 10000 / 490 ≈ 1273.5, the production load is ≈ 3726.5, the accelerated rod load is
        // 12000, and the peak is ≈ 15726.5.
        double buoyancyCorrection = fluidSpecificGravity * WaterWeightDensity * rodWeightInAir / SteelWeightDensity;
        // This term goes negative when the fluid load is below the buoyancy correction. Only the
        // final sum is passed to RodPumpBounds.
        double productionLoad = fluidLoad - buoyancyCorrection;
        double acceleratedRodLoad = rodWeightInAir * (1.0 + accelerationFactorF1);
        double peakLoad = productionLoad + acceleratedRodLoad;
        RodPumpBounds.RodLoad.Validate(peakLoad, "prl");
        return peakLoad;
    }

    /// <summary>
    /// Minimum Polished Rod Load in the Mills form.
    /// </summary>
    public static double MillsMinimumPolishedRodLoad(
        double rodWeightInAir,
        double fluidSpecificGravity,
        double accelerationFactorF2)
    {
        if (rodWeightInAir <= 0) throw new ArgumentException("Rod weight in air must be positive.", nameof(rodWeightInAir));
        if (fluidSpecificGravity <= 0) throw new ArgumentException("Fluid specific gravity must be positive.", nameof(fluidSpecificGravity));
        if (accelerationFactorF2 < 0) throw new ArgumentException("Acceleration factor F2 cannot be negative.", nameof(accelerationFactorF2));

        double buoyancyCorrection = fluidSpecificGravity * WaterWeightDensity * rodWeightInAir / SteelWeightDensity;
        // Example: rod weight 10000, SG 1, F2 0.1 gives 9000 − 1273.5 ≈ 7726.5. Any F2 of 1 or
        // more makes the first term non-positive, so the result is negative and throws.
        double minimumLoad = rodWeightInAir * (1.0 - accelerationFactorF2) - buoyancyCorrection;
        if (minimumLoad < 0)
            throw new ArgumentException(
                "MPRL would be negative; the rod string would be in compression.", nameof(accelerationFactorF2));
        return minimumLoad;
    }

    /// <summary>Maximum pumping speed at which the downstroke acceleration factor stays within the limit.</summary>
    public static double MaximumPumpingSpeed(
        double strokeLength, double crankToPitmanRatio, double accelerationLimit,
        PumpingUnitGeometry geometry = PumpingUnitGeometry.Conventional)
    {
        // Solves the F2 formula for speed. Stroke 100, ratio 0.25, conventional unit and limit
        // 0.1064 give sqrt(70471.2 × 0.1064 / 75) ≈ 10, matching the F2 example. Speed is an
        // output here, so ValidateMillsMotion is not called and its other two checks are repeated
        // inline.
        if (strokeLength <= 0) throw new ArgumentException("Stroke length must be positive.", nameof(strokeLength));
        if (!(crankToPitmanRatio >= 0 && crankToPitmanRatio < 1.0))
            throw new ArgumentException("Crank-to-pitman ratio must be in [0, 1).", nameof(crankToPitmanRatio));
        if (accelerationLimit <= 0) throw new ArgumentException("Acceleration limit must be positive.", nameof(accelerationLimit));

        // An undefined geometry throws here via UnknownGeometry. AirBalanced uses 1 + ratio, which
        // enlarges the denominator, so it yields a lower speed than Conventional for the same
        // limit whenever the ratio is above zero.
        double downstrokeMotion = DownstrokeMotionFactor(crankToPitmanRatio, geometry);
        double denominator = strokeLength * downstrokeMotion;
        return Math.Sqrt(AccelerationDivisor * accelerationLimit / denominator);
    }
}
