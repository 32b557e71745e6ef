/*
 * Sucker-rod property calculations built on two constants, SteelModulus and SteelDensity. They
 * cover weight in air and in fluid, static stretch, stress and resonant speed, plus a per-foot
 * weight for five coupled rod sizes. Area from AreaFromDiameter feeds the weight, stretch and
 * stress methods. TotalStaticStretch reuses the two stretch methods and their checks.
 */
using System;

namespace Mimebex.Engineering.AL.RP;

/// <summary>
/// Sucker rod geometry, weight, stretch, and stress.
/// </summary>
public static class Rod
{
    public const double SteelModulus = 30000000.0;
    public const double SteelDensity = 0.2835648148148148;

    /// <summary>
    /// Lookup for CoupledWeightPerFoot; a diameter must match one of these five entries to within
    /// 1e-6.
    /// </summary>
    private static readonly (double Diameter, double WeightPerFoot)[] CoupledRodTable =
    {
        (0.625, 1.16),
        (0.75, 1.63),
        (0.875, 2.16),
        (1.0, 2.88),
        (1.125, 3.64),
    };

    public static double WeightInAir(double rodArea, double rodLength)
    {
        if (rodArea <= 0) throw new ArgumentException("Rod area must be positive.", nameof(rodArea));
        if (rodLength <= 0) throw new ArgumentException("Rod length must be positive.", nameof(rodLength));

        // Example: a rod of area 0.6013 and length 5000 weighs 0.28356 × 0.6013 × 5000 × 12 ≈
        // 10231.
        return SteelDensity * rodArea * rodLength * 12.0;
    }

    public static double BuoyantWeight(double weightInAir, double fluidSpecificGravity)
    {
        if (weightInAir <= 0) throw new ArgumentException("Weight in air must be positive.", nameof(weightInAir));
        if (fluidSpecificGravity <= 0) throw new ArgumentException("Fluid specific gravity must be positive.", nameof(fluidSpecificGravity));

        // For SG 1 the factor is 0.872, so 10000 becomes 8720. The result stays positive only for
        // SG below 7.8125.
        return weightInAir * (1.0 - 0.128 * fluidSpecificGravity);
    }

    public static double StretchDueToFluidLoad(double fluidLoad, double rodLength, double rodArea)
    {
        if (fluidLoad < 0) throw new ArgumentException("Fluid load cannot be negative.", nameof(fluidLoad));
        if (rodLength <= 0) throw new ArgumentException("Rod length must be positive.", nameof(rodLength));
        if (rodArea <= 0) throw new ArgumentException("Rod area must be positive.", nameof(rodArea));

        // Example: fluid load 4000, length 5000 and area 0.6 give 4000 × 60000 / (3e7 × 0.6) ≈
        // 13.33.
        return fluidLoad * rodLength * 12.0 / (SteelModulus * rodArea);
    }

    public static double StretchDueToRodWeight(double rodWeightInAir, double rodLength, double rodArea)
    {
        if (rodWeightInAir <= 0) throw new ArgumentException("Rod weight must be positive.", nameof(rodWeightInAir));
        if (rodLength <= 0) throw new ArgumentException("Rod length must be positive.", nameof(rodLength));
        if (rodArea <= 0) throw new ArgumentException("Rod area must be positive.", nameof(rodArea));

        // Divided by two against the fluid-load case. Weight 10000 with the same length and area
        // gives ≈ 16.67.
        return rodWeightInAir * rodLength * 12.0 / (2.0 * SteelModulus * rodArea);
    }

    public static double TotalStaticStretch(double fluidLoad, double rodWeightInAir, double rodLength, double rodArea)
    {
        // Argument checks come from the two callees; the example values sum to ≈ 30.0.
        return StretchDueToFluidLoad(fluidLoad, rodLength, rodArea) + StretchDueToRodWeight(rodWeightInAir, rodLength, rodArea);
    }

    public static double MaximumStress(double peakLoad, double rodArea)
    {
        if (peakLoad <= 0) throw new ArgumentException("Peak load must be positive.", nameof(peakLoad));
        if (rodArea <= 0) throw new ArgumentException("Rod area must be positive.", nameof(rodArea));
        return peakLoad / rodArea;
    }

    public static double MinimumStress(double minimumLoad, double rodArea)
    {
        // Zero is accepted here, while MaximumStress rejects zero.
        if (minimumLoad < 0) throw new ArgumentException("Minimum load cannot be negative.", nameof(minimumLoad));
        if (rodArea <= 0) throw new ArgumentException("Rod area must be positive.", nameof(rodArea));
        return minimumLoad / rodArea;
    }

    public static double StressRange(double maxStress, double minStress)
    {
        if (maxStress < minStress)
            throw new ArgumentException("Maximum stress must be >= minimum stress.", nameof(maxStress));
        return maxStress - minStress;
    }

    public static double AreaFromDiameter(double diameter)
    {
        if (diameter <= 0) throw new ArgumentException("Diameter must be positive.", nameof(diameter));
        return Math.PI / 4.0 * diameter * diameter;
    }

    /// <summary>Plain steel rod weight per foot (lb/ft) in air, without couplings.</summary>
    public static double WeightPerFoot(double diameter)
    {
        double area = AreaFromDiameter(diameter);
        // Gives bare steel only: for 0.875 this is ≈ 2.046, below the 2.16 that
        // CoupledWeightPerFoot returns.
        return SteelDensity * area * 12.0;
    }

    public static double CoupledWeightPerFoot(double diameter)
    {
        foreach ((double d, double w) in CoupledRodTable)
        {
            // The tolerance lets 7/8 pass as 0.875. Any size not in the table, including a
            // non-positive value, falls through to the exception.
            if (Math.Abs(diameter - d) <= 1.0e-6)
                return w;
        }
        throw new ArgumentException("Rod diameter must be one of the Table 20-1 sizes: 5/8, 3/4, 7/8, 1 or 1-1/8 in.", nameof(diameter));
    }

    public static double ResonantPumpingSpeed(double rodLength)
    {
        if (rodLength <= 0) throw new ArgumentException("Rod length must be positive.", nameof(rodLength));
        // Inversely proportional to rod length; 5000 gives 47.4.
        return 237000.0 / rodLength;
    }
}
