/*
 * Represents a chemical component as an immutable record holding its critical constants, acentric
 * factor and molar mass, plus optional pseudo-component and heat-capacity data. The ideal-gas Cp,
 * Cv, enthalpy and entropy methods share one rule for choosing a source. A named correlation is
 * passed to ReferenceIdealGasHeatCapacity. Otherwise a fourth-order polynomial in T is used, with
 * unset higher coefficients taken as zero. With neither source set, these methods throw.
 * FromArrays builds pure compounds from parallel arrays.
 */
namespace Mimebex.Engineering.Thermodynamics.Models;

// Immutable — every property is init-only. Defaults are `null` for the optional
// pseudo-component bookkeeping fields so a constructed pure compound remains
// valid without binding any of them.
public readonly record struct Component(
    string Name,
    double Tc,    // K
    double Pc,    // Pa
    double Omega, // −
    double Mw,    // kg/mol
    double? Tb = null,             // normal boiling point, K
    double? Vc = null,             // critical molar volume, m³/mol
    double? Zc = null,             // critical compressibility factor
    ComponentKind Kind = ComponentKind.Pure,
    int? CarbonNumber = null,
    double? CpA = null, double? CpB = null, double? CpC = null,
    double? CpD = null, double? CpE = null,
    double? CpTmin = null, double? CpTmax = null,
    double? Parachor = null,
    string? IdealGasCorrelation = null)
{
    /// <summary>A compound from its critical constants, acentric factor and molar mass alone.</summary>
    public Component(string name, double tc, double pc, double omega, double mw)
        : this(name, tc, pc, omega, mw, Tb: null)
    {
    }

    /// <summary>
    /// Reduced temperature is T divided by Tc, so 300 K with a Tc of 600 K gives 0.5.
    /// </summary>
    public double ReducedTemperature(double T) => T / Tc;
    public double ReducedPressure(double P) => P / Pc;

    /// <summary>
    /// True when either source that CpIdealGas can use is set, so callers can test this first and
    /// avoid the exception.
    /// </summary>
    public bool HasCpCoefficients => IdealGasCorrelation is not null || CpA.HasValue;

    public double CpIdealGas(double T)
    {
        // A named correlation takes precedence over polynomial coefficients when both are set.
        if (IdealGasCorrelation is not null)
            return ReferenceIdealGasHeatCapacity.Cp(IdealGasCorrelation, T);
        if (!CpA.HasValue)
            throw new InvalidOperationException(
                $"Cp coefficients not defined for {Name}. Apply ParaffinIdealGasCp.Apply to a pseudo-component, or set CpA..CpE or IdealGasCorrelation.");
        double a = CpA.Value;
        // Only CpA is required, and unset CpB..CpE contribute nothing; CpA = 30 alone gives a
        // constant Cp of 30 at any T.
        double b = CpB ?? 0.0;
        double c = CpC ?? 0.0;
        double d = CpD ?? 0.0;
        double e = CpE ?? 0.0;
        double cp = a + b * T + c * T*T + d * T*T*T + e * T*T*T*T;
        return cp;
    }

    /// <summary>
    /// Cv is Cp minus the gas constant in J/(mol·K), the ideal-gas relation, and it throws just as
    /// CpIdealGas does when no Cp data exists.
    /// </summary>
    public double CvIdealGas(double T) => CpIdealGas(T) - 8.314462618;

    // Ideal-gas enthalpy change (J/mol) from Tref to T
    public double EnthalpyIdealGas(double T, double Tref = 298.15)
    {
        if (IdealGasCorrelation is not null)
            return ReferenceIdealGasHeatCapacity.EnthalpyChange(IdealGasCorrelation, T, Tref);
        if (!CpA.HasValue)
            throw new InvalidOperationException(
                $"Cp coefficients not defined for {Name}. Apply ParaffinIdealGasCp.Apply to a pseudo-component, or set CpA..CpE or IdealGasCorrelation.");
        double a = CpA.Value;
        double b = CpB ?? 0.0;
        double c = CpC ?? 0.0;
        double d = CpD ?? 0.0;
        double e = CpE ?? 0.0;
        // This is the antiderivative of the Cp polynomial, and ΔH is its value at T minus its
        // value at Tref, so T equal to Tref gives 0.
        double hT = a * T + b * T*T / 2 + c * T*T*T / 3 + d * T*T*T*T / 4 + e * T*T*T*T*T / 5;
        double hRef = a * Tref + b * Tref*Tref / 2 + c * Tref*Tref*Tref / 3 + d * Tref*Tref*Tref*Tref / 4 + e * Tref*Tref*Tref*Tref*Tref / 5;
        double deltaH = hT - hRef;
        return deltaH;
    }

    public double EntropyIdealGas(double T, double Tref = 298.15)
    {
        if (IdealGasCorrelation is not null)
            return ReferenceIdealGasHeatCapacity.EntropyChange(IdealGasCorrelation, T, Tref);
        if (!CpA.HasValue)
            throw new InvalidOperationException(
                $"Cp coefficients not defined for {Name}. Apply ParaffinIdealGasCp.Apply to a pseudo-component, or set CpA..CpE or IdealGasCorrelation.");
        double a = CpA.Value;
        double b = CpB ?? 0.0;
        double c = CpC ?? 0.0;
        double d = CpD ?? 0.0;
        double e = CpE ?? 0.0;
        // This integrates Cp/T, so the constant term becomes a·ln T and every other power drops by
        // one. T and Tref must be positive, or the logarithm yields NaN or negative infinity.
        double sT = a * Math.Log(T) + b * T + c * T*T / 2 + d * T*T*T / 3 + e * T*T*T*T / 4;
        double sRef = a * Math.Log(Tref) + b * Tref + c * Tref*Tref / 2 + d * Tref*Tref*Tref / 3 + e * Tref*Tref*Tref*Tref / 4;
        double deltaS = sT - sRef;
        return deltaS;
    }

    public static Component[] FromArrays(string[] names, double[] Tc, double[] Pc,
        double[] omega, double[] Mw)
    {
        if (names.Length != Tc.Length || Tc.Length != Pc.Length || Pc.Length != omega.Length || omega.Length != Mw.Length)
            throw new ArgumentException("All arrays must have the same length.");
        Component[] components = new Component[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // The short constructor leaves every optional field null and sets Kind to Pure.
            components[i] = new Component(names[i], Tc[i], Pc[i],
                omega[i], Mw[i]);
        }

        return components;
    }
}
