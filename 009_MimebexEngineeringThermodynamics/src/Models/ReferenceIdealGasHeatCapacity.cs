/*
 * Computes ideal-gas isobaric heat capacity, and enthalpy and entropy changes between two
 * temperatures, from Planck–Einstein correlations selected by a string id. `Build` fills one
 * static dictionary when the type is initialised, and every public method reads from it. Each
 * public method looks up a `Correlation` through `Find`, validates its temperatures, and sums a
 * constant term plus one contribution per `Term`. The dimensionless result is then scaled by the
 * molar gas constant 8.314462618 J/(mol·K). Enthalpy and entropy changes are differences of
 * antiderivatives evaluated at the requested temperature and the reference temperature.
 */
namespace Mimebex.Engineering.Thermodynamics.Models;

using System;
using System.Collections.Generic;

/// <summary>
/// Ideal-gas isobaric heat-capacity correlations used by reference equations of
/// state. These are numerical equation inputs keyed by equation id; they are not
/// runtime external references to fluids or REFPROP.
/// </summary>
public static class ReferenceIdealGasHeatCapacity
{
    // Numeric values are the published ideal-gas coefficients for the named
    // fluid/equation. Keep these as exact reference-source identifiers.
    public const string Methane = "methane/setzmann-wagner-1991";
    public const string Ethane = "ethane/buecker-wagner-2006";
    public const string Propane = "propane/lemmon-mclinden-wagner-2009";
    public const string NButane = "n-butane/buecker-wagner-2006";
    public const string IButane = "i-butane/buecker-wagner-2006";
    public const string Ethylene = "ethylene/smukala-span-wagner-2000";
    public const string Propylene = "propylene/lemmon-overhoff-2010";
    public const string OneButene = "1-butene/lemmon-ihmels-2005";
    public const string CarbonDioxide = "carbon-dioxide/span-wagner-1996";

    /// <summary>
    /// Keys come straight from the dictionary, so their enumeration order is not guaranteed.
    /// </summary>
    public static IReadOnlyCollection<string> Ids => Correlations.Keys;

    /// <summary>
    /// Unlike `Find`, a null or unknown id returns false here rather than throwing.
    /// </summary>
    public static bool Contains(string? id) => id is not null && Correlations.ContainsKey(id);

    public static double Cp(string id, double temperature)
    {
        // The lookup runs before temperature validation, so an unknown id is reported even when
        // the temperature is also invalid.
        var correlation = Find(id);
        RequirePositive(temperature, nameof(temperature));
        return 8.314462618 * CpOverR(correlation, temperature);
    }

    public static double EnthalpyChange(string id, double temperature, double referenceTemperature = 298.15)
    {
        var correlation = Find(id);
        RequirePositive(temperature, nameof(temperature));
        RequirePositive(referenceTemperature, nameof(referenceTemperature));
        // Equal temperatures skip both antiderivative evaluations and return an exact zero.
        if (temperature == referenceTemperature)
        {
            return 0.0;
        }
        return 8.314462618 * (EnthalpyOverR(correlation, temperature) - EnthalpyOverR(correlation, referenceTemperature));
    }

    public static double EntropyChange(string id, double temperature, double referenceTemperature = 298.15)
    {
        var correlation = Find(id);
        RequirePositive(temperature, nameof(temperature));
        RequirePositive(referenceTemperature, nameof(referenceTemperature));
        if (temperature == referenceTemperature)
        {
            return 0.0;
        }
        // Only the temperature-dependent part of the entropy is returned; no pressure term is
        // included.
        return 8.314462618 * (EntropyOverR(correlation, temperature) - EntropyOverR(correlation, referenceTemperature));
    }

    private static Correlation Find(string id)
    {
        if (id is null || !Correlations.TryGetValue(id, out var correlation))
        {
            throw new ArgumentException($"Unknown ideal-gas heat-capacity correlation '{id}'.", nameof(id));
        }
        return correlation;
    }

    private static void RequirePositive(double temperature, string name)
    {
        // The negated comparison also rejects NaN, since NaN > 0 is false. `IsFinite` rejects
        // positive infinity.
        if (!(temperature > 0.0) || !double.IsFinite(temperature))
        {
            throw new ArgumentOutOfRangeException(name, temperature, "Temperature must be positive and finite.");
        }
    }

    private static double CpOverR(Correlation correlation, double temperature)
    {
        // For example, carbon dioxide is built with logTau 2.5, so its constant cp/R is 3.5.
        var value = correlation.TranslationalRotational;
        foreach (var term in correlation.Terms)
        {
            value += PlanckEinsteinCp(term, temperature);
        }
        return value;
    }

    private static double EnthalpyOverR(Correlation correlation, double temperature)
    {
        // The antiderivative of a constant c0 with respect to T is c0·T.
        var value = correlation.TranslationalRotational * temperature;
        foreach (var term in correlation.Terms)
        {
            value += PlanckEinsteinEnergy(term, temperature);
        }
        return value;
    }

    private static double EntropyOverR(Correlation correlation, double temperature)
    {
        // The antiderivative of c0/T with respect to T is c0·ln T.
        var value = correlation.TranslationalRotational * Math.Log(temperature);
        foreach (var term in correlation.Terms)
        {
            value += PlanckEinsteinPhi(term, temperature);
        }
        return value;
    }

    private static double PlanckEinsteinCp(Term term, double temperature)
    {
        // For example, methane's first term at 298.15 K gives x = 648/298.15 ≈ 2.173.
        var x = term.Theta / temperature;
        var ex = Math.Exp(-x);
        // When T is tiny, x can reach infinity and exp(-x) underflows to zero. Returning early
        // avoids infinity times zero yielding NaN, and the term's true contribution is negligible
        // there anyway.
        if (ex == 0.0)
        {
            return 0.0;
        }
        // This denominator equals 1 − e^(−x). It is computed through `ExpM1` so that it keeps
        // precision when x is small, that is, at high temperature.
        var denom = -ExpM1(-x);
        // This is a·x²·e^(−x)/(1 − e^(−x))², which is the Planck–Einstein term rewritten with
        // negative exponents so that it cannot overflow for large x.
        return term.Amplitude * x * x * ex / (denom * denom);
    }

    private static double PlanckEinsteinEnergy(Term term, double temperature)
    {
        var x = term.Theta / temperature;
        var ex = Math.Exp(-x);
        if (ex == 0.0)
        {
            return 0.0;
        }
        // This is the analytic temperature integral of Cp/R. Using a cancelled
        // formula such as x*ex/expm1(x) can collapse to zero at high T.
        return term.Amplitude * term.Theta * ex / -ExpM1(-x);
    }

    private static double PlanckEinsteinPhi(Term term, double temperature)
    {
        var x = term.Theta / temperature;
        var ex = Math.Exp(-x);
        if (ex == 0.0)
        {
            return 0.0;
        }
        // Here xc is 1 − e^(−x). The result is a·(x/(e^x − 1) − ln(1 − e^(−x))), the
        // T-antiderivative of this term's cp/(R·T).
        var xc = -ExpM1(-x);
        return term.Amplitude * (x * ex / xc - Math.Log(xc));
    }

    private static double ExpM1(double x)
    {
        // Below −40, e^x is under 4.3e-18, smaller than half an ulp of 1, so the exact double
        // result is −1.
        if (x < -40.0)
        {
            return -1.0;
        }
        // A Taylor series through x⁴ avoids the cancellation in exp(x) − 1 near zero. At |x| <
        // 1e-5, the omitted x⁵/120 term is negligible.
        if (Math.Abs(x) < 1.0e-5)
        {
            return x + x * x * (0.5 + x * (1.0 / 6.0 + x / 24.0));
        }
        return Math.Exp(x) - 1.0;
    }

    private static Dictionary<string, Correlation> Build()
    {
        // Ordinal comparison makes id lookup exact and case-sensitive.
        var values = new Dictionary<string, Correlation>(StringComparer.Ordinal);

        // `Absolute` takes the term temperatures already in kelvin.
        values[Methane] = Absolute(
            3.0016,
            [0.008449, 4.6942, 3.4865, 1.6572, 1.4115],
            [648.0, 1957.0, 3895.0, 5705.0, 15080.0]);

        // `Reduced` takes the reducing temperature first and multiplies each exponent by it. For
        // example, ethane's first term becomes 1.409105233 × 305.322 ≈ 430.23 K.
        values[Ethane] = Reduced(
            305.322,
            3.003039265,
            [1.117433359, 3.467773215, 6.94194464, 5.970850948],
            [1.409105233, 4.009917071, 6.596709834, 13.97981027]);

        values[Propane] = Reduced(
            369.89,
            3.0,
            [3.043, 5.874, 9.337, 7.922],
            [1.062478, 3.344237, 5.363757, 11.762957]);

        values[NButane] = Reduced(
            425.125,
            3.24680487,
            [5.54913289, 11.4648996, 7.59987584, 9.66033239],
            [0.774840445, 3.340602552, 4.970513096, 9.975553778]);

        values[IButane] = Reduced(
            407.81,
            3.05956619,
            [4.94641014, 4.09475197, 15.6632824, 9.73918122],
            [0.951277902, 2.387895885, 4.346904269, 10.36885864]);

        values[Ethylene] = Reduced(
            282.35,
            3.0,
            [2.49395851, 3.0027152, 2.5126584, 3.99064217],
            [4.43266896, 5.74840149, 7.8027825, 15.5851154]);

        values[Propylene] = Absolute(
            3.0,
            [1.544, 4.013, 8.923, 6.02],
            [324.0, 973.0, 1932.0, 4317.0]);

        values[OneButene] = Absolute(
            2.9197,
            [2.9406, 6.5395, 14.535, 5.8971],
            [274.0, 951.0, 2127.0, 5752.0]);

        values[CarbonDioxide] = Reduced(
            304.1282,
            2.5,
            [1.99427042, 0.62105248, 0.41195293, 1.04028922, 0.08327678],
            [3.15163, 6.1119, 6.77708, 11.32384, 27.08792]);

        return values;
    }

    /// <summary>
    /// Amplitudes and thetas are paired by index, with the count taken from `amplitude`. A shorter
    /// `thetaKelvin` array throws, and extra entries are ignored.
    /// </summary>
    private static Correlation Absolute(double logTau, double[] amplitude, double[] thetaKelvin)
    {
        var terms = new Term[amplitude.Length];
        for (var i = 0; i < terms.Length; i++)
        {
            terms[i] = new Term(amplitude[i], thetaKelvin[i]);
        }
        // The constant cp/R stored in the correlation is one more than the supplied logTau
        // coefficient.
        return new Correlation(1.0 + logTau, terms);
    }

    private static Correlation Reduced(double reducingTemperature, double logTau, double[] amplitude, double[] reducedExponent)
    {
        var terms = new Term[amplitude.Length];
        for (var i = 0; i < terms.Length; i++)
        {
            terms[i] = new Term(amplitude[i], reducedExponent[i] * reducingTemperature);
        }
        return new Correlation(1.0 + logTau, terms);
    }

    /// <summary>
    /// This is initialised once with the type. No method here modifies it afterwards, so every call
    /// reads the same table.
    /// </summary>
    private static readonly Dictionary<string, Correlation> Correlations = Build();

    /// <summary>
    /// `Theta` is always in kelvin, after conversion by `Absolute` or `Reduced`.
    /// </summary>
    private readonly record struct Term(double Amplitude, double Theta);

    private sealed class Correlation
    {
        public Correlation(double translationalRotational, Term[] terms)
        {
            TranslationalRotational = translationalRotational;
            Terms = terms;
        }

        public double TranslationalRotational { get; }
        public Term[] Terms { get; }
    }
}
