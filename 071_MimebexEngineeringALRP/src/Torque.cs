/*
 * Sizes the surface equipment of a rod pump: counterbalance effect from loads, net and peak
 * torque, polished-rod horsepower from a load or a dynamometer card, and prime mover horsepower
 * from hydraulic and friction horsepower plus a safety factor. Typical inputs are the polished-rod
 * loads from Load and the net lift from Pump. The methods are independent, stateless formulas. The
 * one exception is PolishedRodHorsepowerFromCard, which turns card readings into a work load and
 * hands it to PolishedRodHorsepower.
 */
using System;

namespace Mimebex.Engineering.AL.RP;

/// <summary>
/// Gear reducer torque and prime mover sizing.
/// </summary>
public static class Torque
{
    /// <summary>Ideal counterbalance effect: CBE ≈ WbT + Fl/2.</summary>
    public static double IdealCounterbalanceEffect(double buoyantRodWeight, double fluidLoad)
    {
        if (buoyantRodWeight <= 0) throw new ArgumentException("Buoyant rod weight must be positive.", nameof(buoyantRodWeight));
        if (fluidLoad < 0) throw new ArgumentException("Fluid load cannot be negative.", nameof(fluidLoad));
        // Example: buoyant weight 8720 and fluid load 4000 give 8720 + 2000 = 10720.
        return buoyantRodWeight + fluidLoad / 2.0;
    }

    /// <summary>Ideal counterbalance effect from PPRL and MPRL.</summary>
    public static double IdealCounterbalanceEffectFromLoads(double pprl, double mprl)
    {
        if (pprl <= 0) throw new ArgumentException("PPRL must be positive.", nameof(pprl));
        if (mprl < 0) throw new ArgumentException("MPRL cannot be negative.", nameof(mprl));
        if (pprl < mprl)
            throw new ArgumentException("PPRL must be >= MPRL.", nameof(pprl));
        // Midpoint of the two loads; 15000 and 6000 give 10500. Equal loads are allowed and return
        // that load.
        return (pprl + mprl) / 2.0;
    }

    public static double CounterbalanceAdjustment(double idealCbe, double actualCbe)
    {
        if (idealCbe <= 0) throw new ArgumentException("Ideal CBE must be positive.", nameof(idealCbe));
        if (actualCbe < 0) throw new ArgumentException("Actual CBE cannot be negative.", nameof(actualCbe));
        // Signed result: positive when the actual effect is below the ideal, negative when it
        // exceeds it. Nothing stops an actual effect of zero.
        return idealCbe - actualCbe;
    }

    /// <summary>Net torque = (PPRL − CBE) × C.</summary>
    public static double NetTorque(double polishedRodLoad, double counterbalanceEffect, double torqueFactor)
    {
        if (torqueFactor < 0) throw new ArgumentException("Torque factor cannot be negative.", nameof(torqueFactor));
        // Only the torque factor is checked, so the result is negative whenever the rod load is
        // below the counterbalance effect.
        return (polishedRodLoad - counterbalanceEffect) * torqueFactor;
    }

    /// <summary>Peak Net Torque estimate = (PPRL − MPRL) × S / 4.</summary>
    public static double PeakNetTorqueEstimate(double pprl, double mprl, double strokeLength)
    {
        if (pprl <= 0) throw new ArgumentException("PPRL must be positive.", nameof(pprl));
        if (mprl < 0) throw new ArgumentException("MPRL cannot be negative.", nameof(mprl));
        if (pprl < mprl)
            throw new ArgumentException("PPRL must be >= MPRL.", nameof(pprl));
        if (strokeLength <= 0) throw new ArgumentException("Stroke length must be positive.", nameof(strokeLength));

        // Example: 15000 and 6000 with stroke 100 give 9000 × 100 / 4 = 225000.
        return (pprl - mprl) * strokeLength / 4.0;
    }

    /// <summary>
    /// Polished rod horsepower = card work load × stroke × SPM / 396000
    /// (33,000 ft·lb/min per horsepower × 12 in/ft).
    /// </summary>
    public static double PolishedRodHorsepower(double cardWorkLoad, double strokeLength, double pumpingSpeed)
    {
        if (cardWorkLoad < 0) throw new ArgumentException("Card work load cannot be negative.", nameof(cardWorkLoad));
        if (strokeLength <= 0) throw new ArgumentException("Stroke length must be positive.", nameof(strokeLength));
        if (pumpingSpeed <= 0) throw new ArgumentException("Pumping speed must be positive.", nameof(pumpingSpeed));

        // Example: work load 9000, stroke 100 and speed 10 give 9000000 / 396000 ≈ 22.73. A zero
        // work load is allowed and gives zero.
        return cardWorkLoad * strokeLength * pumpingSpeed / 396000.0;
    }

    /// <summary>
    /// Polished rod horsepower from a recorded dynamometer card's upper area (inches²),
    /// card length (inches) and dynamometer load constant (lb/in).
    /// </summary>
    public static double PolishedRodHorsepowerFromCard(double dynamometerConstant, double upperCardArea, double cardLength, double strokeLength, double pumpingSpeed)
    {
        if (dynamometerConstant <= 0) throw new ArgumentException("Dynamometer constant must be positive.", nameof(dynamometerConstant));
        if (upperCardArea < 0) throw new ArgumentException("Card area cannot be negative.", nameof(upperCardArea));
        if (cardLength <= 0) throw new ArgumentException("Card length must be positive.", nameof(cardLength));

        // The card work load is constant × area / length, e.g. 2000 × 2 / 3 ≈ 1333.3. Stroke and
        // speed are validated inside PolishedRodHorsepower, not here.
        return PolishedRodHorsepower(dynamometerConstant * upperCardArea / cardLength, strokeLength, pumpingSpeed);
    }

    /// <summary>Hydraulic horsepower (rate in BPD, liquid specific gravity, net lift in feet) = 7.36×10⁻⁶ × QL × γ_l × NL.</summary>
    public static double HydraulicHorsepower(double liquidRate, double liquidSpecificGravity, double netLift)
    {
        if (liquidRate < 0) throw new ArgumentException("Liquid rate cannot be negative.", nameof(liquidRate));
        if (liquidSpecificGravity <= 0) throw new ArgumentException("Liquid specific gravity must be positive.", nameof(liquidSpecificGravity));
        if (netLift < 0) throw new ArgumentException("Net lift cannot be negative.", nameof(netLift));

        // Example: 500 BPD, SG 1 and net lift 4230.9 give ≈ 15.57.
        return 7.36e-6 * liquidRate * liquidSpecificGravity * netLift;
    }

    /// <summary>Rod-string friction horsepower = 6.31×10⁻⁷ × W × S × P.</summary>
    public static double FrictionHorsepower(double rodStringWeight, double strokeLength, double pumpingSpeed)
    {
        if (rodStringWeight <= 0) throw new ArgumentException("Rod string weight must be positive.", nameof(rodStringWeight));
        if (strokeLength <= 0) throw new ArgumentException("Stroke length must be positive.", nameof(strokeLength));
        if (pumpingSpeed <= 0) throw new ArgumentException("Pumping speed must be positive.", nameof(pumpingSpeed));

        // Example: weight 10000, stroke 100 and speed 10 give 6.31e-7 × 1e7 = 6.31.
        return 6.31e-7 * rodStringWeight * strokeLength * pumpingSpeed;
    }

    /// <summary>Prime mover horsepower sizing = S × (hydraulic + friction).</summary>
    public static double PrimeMoverHorsepower(double hydraulicHorsepower, double frictionHorsepower, double safetyFactor)
    {
        if (hydraulicHorsepower < 0) throw new ArgumentException("Hydraulic horsepower cannot be negative.", nameof(hydraulicHorsepower));
        if (frictionHorsepower < 0) throw new ArgumentException("Friction horsepower cannot be negative.", nameof(frictionHorsepower));
        if (safetyFactor < 1.0) throw new ArgumentException("Safety factor cannot be below 1.", nameof(safetyFactor));
        // A factor of exactly 1 is accepted and returns the plain sum. With the examples above and
        // 1.5, the result is 1.5 × 21.88 ≈ 32.82.
        return safetyFactor * (hydraulicHorsepower + frictionHorsepower);
    }
}
