using System;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// Competitive Langmuir adsorption and the two-site surfactant isotherm.
///
/// <para><b>Why the isotherm, not a fixed adsorption number.</b> Surfactant adsorption is a
/// data-driven input — there is no universal value. A Langmuir isotherm is the minimal form that
/// captures what a fixed number cannot: (a) adsorption depends on the surfactant's slug
/// concentration, (b) it saturates — the isotherm has a finite plateau and never grows without
/// bound, and (c) under the two-site refinement a second site adds its own contribution. The
/// library does not <i>fit</i> isotherm coefficients from raw adsorption-versus-concentration
/// data; the coefficients are the inputs, this is the curve they describe.</para>
/// </summary>
public static class SurfactantAdsorption
{
    /// <summary>
    /// Single-site Langmuir isotherm:
    /// Γ = a·C / (1 + b·C).
    /// </summary>
    /// <param name="surfactantConcentrationPercent">Surfactant concentration C in the slug (% wt).
    /// Finite, non-negative, at most the library maximum.</param>
    /// <param name="a">Langmuir numerator (kg/kg per % wt). Finite, non-negative.</param>
    /// <param name="b">Langmuir denominator (per % wt). Finite, non-negative; C = 0 gives
    /// Γ = 0 regardless of b.</param>
    /// <returns>Adsorbed surfactant Γ in kg per kg of rock.</returns>
    public static double ByLangmuir(double surfactantConcentrationPercent, double a, double b)
    {
        ChemicalBounds.SurfactantConcentration.Validate(surfactantConcentrationPercent, nameof(surfactantConcentrationPercent));
        ChemicalBounds.SurfactantLangmuirCoefficient.Validate(a, nameof(a));
        ChemicalBounds.SurfactantLangmuirCoefficient.Validate(b, nameof(b));
        // With a, b and C all non-negative, the denominator is at least 1, so b = 0 is allowed and
        // makes the isotherm linear (a·C). For example, a = 0.002, b = 0.5 and C = 2 give 0.004 /
        // 2 = 0.002 kg/kg.
        double adsorbed = a * surfactantConcentrationPercent / (1.0 + b * surfactantConcentrationPercent);
        // Coefficients within their bound can still give more than 1 kg/kg. That throws here
        // rather than being clamped.
        ChemicalBounds.AdsorbedSurfactant.Validate(adsorbed, nameof(adsorbed));
        return adsorbed;
    }

    /// <summary>
    /// Two-site surfactant isotherm:
    ///
    /// <para>Γ = a₁·C / (1 + b₁·C) + a₂·C / (1 + b₂·C)</para>
    ///
    /// the sum of two independent Langmuir sites, each validated on its own and the total
    /// validated against the adsorbed-surfactant bound.
    /// </summary>
    /// <param name="surfactantConcentrationPercent">Surfactant concentration C in the slug (% wt).</param>
    /// <param name="a1">First-site Langmuir numerator (kg/kg per % wt).</param>
    /// <param name="b1">First-site Langmuir denominator (per % wt).</param>
    /// <param name="a2">Second-site Langmuir numerator (kg/kg per % wt).</param>
    /// <param name="b2">Second-site Langmuir denominator (per % wt).</param>
    /// <returns>Total adsorbed surfactant Γ = Γ₁ + Γ₂ in kg per kg of rock.</returns>
    public static double ByTwoSite(
        double surfactantConcentrationPercent,
        double a1, double b1,
        double a2, double b2)
    {
        // Each site is validated inside ByLangmuir, but two sites that each pass can sum past 1
        // kg/kg, hence the second check on the total.
        double adsorbed = ByLangmuir(surfactantConcentrationPercent, a1, b1)
            + ByLangmuir(surfactantConcentrationPercent, a2, b2);
        ChemicalBounds.AdsorbedSurfactant.Validate(adsorbed, nameof(adsorbed));
        return adsorbed;
    }

    /// <summary>
    /// The Langmuir plateau for one site, a/b, the asymptote the isotherm approaches as
    /// C → ∞.
    /// </summary>
    public static double LangmuirPlateau(double a, double b)
    {
        ChemicalBounds.SurfactantLangmuirCoefficient.Validate(a, nameof(a));
        ChemicalBounds.SurfactantLangmuirCoefficient.Validate(b, nameof(b));
        // The coefficient bound admits b = 0, but then the isotherm is linear and has no finite
        // plateau. For example, a = 0.002 and b = 0.5 give a plateau of 0.004 kg/kg.
        if (b <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(b), b,
                "Langmuir plateau a/b requires b > 0.");
        }
        double plateau = a / b;
        ChemicalBounds.AdsorbedSurfactant.Validate(plateau, nameof(plateau));
        return plateau;
    }

    /// <summary>
    /// The two-site plateau: Γ₁,max + Γ₂,max — the asymptotic total surfactant loss under a
    /// two-site isotherm.
    /// </summary>
    public static double TwoSitePlateau(double a1, double b1, double a2, double b2)
        => LangmuirPlateau(a1, b1) + LangmuirPlateau(a2, b2);

    /// <summary>
    /// The Henry slope K of the Langmuir isotherm — the low-concentration response that drives
    /// chromatographic separation, as a linear function of effective salinity:
    ///
    /// <para>K = a₃₁ + a₃₂·Se</para>
    ///
    /// where Se is the effective salinity in percent.
    /// </summary>
    public static double LangmuirSlope(double a31, double a32, Core.Measures.Salinity effectiveSalinity)
    {
        ChemicalBounds.SurfactantLangmuirCoefficient.Validate(a31, nameof(a31));
        ChemicalBounds.SurfactantLangmuirCoefficient.Validate(a32, nameof(a32));
        Core.Validation.SalinityBounds.Any.Validate(effectiveSalinity, nameof(effectiveSalinity));
        // Se is used in percent. For example, a31 = 0.1, a32 = 0.05 and Se = 4 % give K = 0.3. The
        // result must itself stay within the coefficient bound, so a large a32·Se throws.
        double slope = a31 + a32 * effectiveSalinity.Percent;
        ChemicalBounds.SurfactantLangmuirCoefficient.Validate(slope, nameof(slope));
        return slope;
    }
}
