/*
 * Computes a mixture's ideal-gas molar enthalpy and entropy by mole-fraction-weighting each
 * component's value relative to 298.15 K, with entropy also taking the mixing term and a pressure
 * term against 1 atm.
 */
namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// Mixture-level, composition-weighted property calculations for the Mixture model.
/// </summary>
internal static class MixtureProperties
{
    public const double ReferenceTemperature = 298.15;
    public const double ReferencePressure = 101325.0;   // 1 atm

    public static double EnthalpyIdealGas(Mixture mixture, double T)
    {
        var z = mixture.MoleFractionsArray;
        var components = mixture.ComponentsArray;
        double h = 0;
        for (int i = 0; i < z.Length; i++)
            h += z[i] * components[i].EnthalpyIdealGas(T, ReferenceTemperature);
        return h;
    }

    /// <summary>Ideal-gas increments: Σx·S_i(T) − R·Σ(x_i·ln x_i) − R·ln(P/P_ref).</summary>
    public static double EntropyIdealGas(Mixture mixture, double T, double P)
    {
        var z = mixture.MoleFractionsArray;
        var components = mixture.ComponentsArray;
        double s = 0, composition = 0;
        for (int i = 0; i < z.Length; i++)
        {
            s += z[i] * components[i].EntropyIdealGas(T, ReferenceTemperature);
            // Zero fractions are skipped because x·ln x tends to 0 as x approaches 0, while
            // Math.Log(0) gives negative infinity and 0 times that would be NaN.
            if (z[i] > 0) composition += z[i] * Math.Log(z[i]);
        }
        // At P = 101325 Pa this term is zero; doubling P lowers s by R·ln 2, about 5.76.
        s -= 8.314462618 * Math.Log(P / ReferencePressure);
        s -= 8.314462618 * composition;
        return s;
    }
}
