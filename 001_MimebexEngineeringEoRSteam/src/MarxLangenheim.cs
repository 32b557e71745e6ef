/*
 * Marx–Langenheim conduction heat-loss functions of the dimensionless time tD = 4(λ/M)·t/h². G(tD)
 * = e^tD·erfc(√tD) + 2√(tD/π) − 1, where ScaledErfc supplies e^(x²)·erfc(x), and a power series
 * replaces this closed form below tD = 0.01. HeatedArea scales G to square feet. The cumulative
 * fractions use G/tD, while the instantaneous fractions use e^tD·erfc(√tD) alone. MandlVolek and
 * MyhillStegemeier build on G and InstantaneousHeatRemainingFraction.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Numerics.Special;

namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// Marx & Langenheim conduction functions.
/// </summary>
public static class MarxLangenheim
{
    public static double DimensionlessTime(
        double timeDays,
        double overburdenConductivityBtuPerFtDayF,
        double reservoirHeatCapacityBtuPerFt3F,
        Length thickness)
    {
        ValidatePositive(timeDays, nameof(timeDays));
        ValidatePositive(overburdenConductivityBtuPerFtDayF, nameof(overburdenConductivityBtuPerFtDayF));
        ValidatePositive(reservoirHeatCapacityBtuPerFt3F, nameof(reservoirHeatCapacityBtuPerFt3F));
        if (thickness.Feet <= 0)
            throw new ArgumentOutOfRangeException(nameof(thickness), thickness.Feet, "Thickness must be positive.");
        double h = thickness.Feet;
        return 4 * (overburdenConductivityBtuPerFtDayF / reservoirHeatCapacityBtuPerFt3F) * timeDays / (h * h);
    }

    public static double G(double dimensionlessTime)
    {
        if (dimensionlessTime < 0) throw new ArgumentOutOfRangeException(nameof(dimensionlessTime), dimensionlessTime, "tD must be ≥ 0.");
        // G(0) is exactly 0; returning it here avoids evaluating the closed form at zero.
        if (dimensionlessTime == 0) return 0;
        double sqrtT = Math.Sqrt(dimensionlessTime);
        // For small tD the closed form subtracts 1 from a value close to 1 and loses digits, which
        // the series avoids. At tD = 0.01, √tD = 0.1, so the last term, of order 0.1^14, is
        // negligible.
        if (dimensionlessTime < 0.01) return SmallTimeG(sqrtT);
        return ScaledErfc(sqrtT) + 2 * sqrtT / Math.Sqrt(Math.PI) - 1;
    }

    /// <summary>
    /// Large-time approximation 2√(tD/π) − 1. It is negative below tD = π/4.
    /// </summary>
    public static double GVanLookeren(double dimensionlessTime)
    {
        if (dimensionlessTime < 0) throw new ArgumentOutOfRangeException(nameof(dimensionlessTime), dimensionlessTime, "tD must be ≥ 0.");
        return (2 * Math.Sqrt(dimensionlessTime / Math.PI)) - 1;
    }

    public static Area HeatedArea(
        double heatInjectionBtuPerDay,
        double overburdenConductivityBtuPerFtDayF,
        double reservoirHeatCapacityBtuPerFt3F,
        Length thickness,
        double temperatureDifferenceF,
        double timeDays)
    {
        ValidatePositive(heatInjectionBtuPerDay, nameof(heatInjectionBtuPerDay));
        ValidatePositive(temperatureDifferenceF, nameof(temperatureDifferenceF));
        double tD = DimensionlessTime(timeDays, overburdenConductivityBtuPerFtDayF, reservoirHeatCapacityBtuPerFt3F, thickness);
        // Computes A = Q·h·G(tD) / (4·λ·ΔT) in ft². The heat capacity M enters only through tD.
        double ft2 = heatInjectionBtuPerDay * thickness.Feet * G(tD) / (4 * overburdenConductivityBtuPerFtDayF * temperatureDifferenceF);
        return Area.FromFt2(ft2);
    }

    /// <summary>Fraction of injected heat still retained after a Marx-Langenheim cumulative heat-loss calculation.</summary>
    public static double CumulativeHeatRemainingFraction(double dimensionlessTime) =>
        dimensionlessTime <= 0 ? 1 : G(dimensionlessTime) / dimensionlessTime;

    /// <summary>
    /// Fraction lost so far, 1 − G/tD. It is 0 for tD ≤ 0.
    /// </summary>
    public static double CumulativeHeatLossFraction(double dimensionlessTime) =>
        1 - CumulativeHeatRemainingFraction(dimensionlessTime);

    /// <summary>
    /// Computes e^tD·erfc(√tD): 1 at tD = 0, about 0.428 at tD = 1, and falling toward 0.
    /// MandlVolek bisects on this steady fall.
    /// </summary>
    public static double InstantaneousHeatRemainingFraction(double dimensionlessTime)
    {
        if (dimensionlessTime < 0) throw new ArgumentOutOfRangeException(nameof(dimensionlessTime), dimensionlessTime, "tD must be ≥ 0.");
        return dimensionlessTime == 0 ? 1 : ScaledErfc(Math.Sqrt(dimensionlessTime));
    }

    public static double InstantaneousHeatLossFraction(double dimensionlessTime) =>
        1 - InstantaneousHeatRemainingFraction(dimensionlessTime);

    /// <summary>
    /// Sums (−1)^n·x^n / Γ(n/2 + 1) for n = 2..14, with x = √tD. Each Gamma value comes from Γ(n/2
    /// + 1) = (n/2)·Γ(n/2), seeded with Γ(1) = 1 and Γ(3/2) = √π/2. The n = 0 and n = 1 terms of
    /// the e^(x²)·erfc(x) expansion cancel the −1 and 2x/√π in G, so the series starts at n = 2.
    /// </summary>
    private static double SmallTimeG(double sqrtTd)
    {
        double sum = 0;
        double power = sqrtTd;
        double factorialTerm = Math.Sqrt(Math.PI) / 2;
        double previousFactorial = 1;
        for (int n = 2; n <= 14; n++)
        {
            power *= sqrtTd;
            double factorial = (n / 2.0) * previousFactorial;
            previousFactorial = factorialTerm;
            factorialTerm = factorial;
            sum += (n % 2 == 0 ? 1.0 : -1.0) * power / factorialTerm;
        }
        return sum;
    }

    /// <summary>
    /// NaN is passed straight through rather than handed to the library evaluation.
    /// </summary>
    private static double ScaledErfc(double x) => double.IsNaN(x) ? double.NaN : ScaledComplementaryError.Evaluate(x);

    /// <summary>
    /// Rejects NaN, infinities, zero and negatives.
    /// </summary>
    private static void ValidatePositive(double value, string name)
    {
        if (!double.IsFinite(value) || value <= 0)
            throw new ArgumentOutOfRangeException(name, value, name + " must be a finite positive value.");
    }
}
