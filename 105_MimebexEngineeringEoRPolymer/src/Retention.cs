using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.EoR.Polymer;

/// <summary>
/// Quasi-static polymer retention physics: Langmuir isotherm, effective
/// porosity, and the steady-state adsorption delay factor.
/// </summary>
public static class Retention
{
    /// <summary>
    /// Returns the Langmuir-adsorbed polymer concentration at the given polymer concentration:
    /// <c>n = a · C / (1 + b · C)</c>.
    /// </summary>
    /// <param name="concentration">Mobile-phase polymer concentration (kg/m³).</param>
    /// <param name="a">Langmuir <c>a</c> coefficient (kg/kg).</param>
    /// <param name="b">Langmuir <c>b</c> coefficient (m³/kg).</param>
    /// <returns>Adsorbed concentration in kg polymer / kg rock.</returns>
    public static double ByLangmuir(PolymerConcentration concentration, double a, double b)
    {
        PolymerBounds.Concentration.Validate(concentration, nameof(concentration));
        PolymerBounds.LangmuirCoefficient.Validate(a, nameof(a));
        PolymerBounds.LangmuirCoefficient.Validate(b, nameof(b));

        double c = concentration.KgPerM3;
        // With a = 0.001, b = 2 and C = 1 kg/m³, n = 0.001 / 3 ≈ 0.00033. When b = 0 the isotherm
        // is linear, n = a·C.
        double n = a * c / (1.0 + b * c);
        // The result is checked too, so inputs that each pass their bounds can still throw here.
        PolymerBounds.AdsorbedConcentration.Validate(n, "adsorbed");
        return n;
    }

    /// <summary>
    /// Plateau adsorption <c>a / b</c> as <c>C → ∞</c>.
    /// </summary>
    /// <param name="a">Langmuir <c>a</c> coefficient.</param>
    /// <param name="b">Langmuir <c>b</c> coefficient (must be &gt; 0).</param>
    /// <returns>Plateau adsorbed concentration (kg polymer / kg rock).</returns>
    public static double LangmuirPlateau(double a, double b)
    {
        PolymerBounds.LangmuirCoefficient.Validate(a, nameof(a));
        PolymerBounds.LangmuirCoefficient.Validate(b, nameof(b));
        // Zero is guarded explicitly rather than left to the shared coefficient bound, because a /
        // 0 would give infinity or NaN instead of a plateau.
        if (b <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(b), b, "Langmuir plateau a/b requires b > 0.");
        }

        double plateau = a / b;
        PolymerBounds.AdsorbedConcentration.Validate(plateau, nameof(plateau));
        return plateau;
    }

    /// <summary>
    /// Effective (mobile) porosity after removing the fraction of pore
    /// volume that polymer-bearing fluid cannot enter. Mirrors
    /// RESPOLYMER's <c>PORVOL</c> keyword interpretation.
    /// </summary>
    /// <param name="porosity">Total rock porosity.</param>
    /// <param name="inaccessiblePoreVolume">Pore-volume fraction (0..1) inaccessible to mobile polymer.</param>
    /// <returns>Effective porosity ready to feed Buckley-Leverett solvers.</returns>
    public static Porosity AccessiblePorosity(
        Porosity porosity,
        double inaccessiblePoreVolume)
    {
        PorosityBounds.Any.Validate(porosity.Fraction, $"{nameof(porosity)}.{nameof(porosity.Fraction)}");
        PolymerBounds.InaccessiblePoreVolume.Validate(inaccessiblePoreVolume, nameof(inaccessiblePoreVolume));

        // For example, φ = 0.25 with 20% inaccessible gives 0.25 · 0.8 = 0.20.
        double value = porosity.Fraction * (1.0 - inaccessiblePoreVolume);
        PorosityBounds.Any.Validate(value, "accessible");
        return Porosity.FromFraction(value);
    }

    /// <summary>
    /// Steady-state polymer retardation factor (ECLIPSE PLYROCK;
    /// RESPOLYMER ADSORPTION). Computed directly from the equilibrium
    /// adsorption isotherm rather than the ROCKV table.
    /// </summary>
    /// <param name="porosity">Total rock porosity (used as <c>φ</c> in the formula).</param>
    /// <param name="rockDensity">Rock bulk density.</param>
    /// <param name="langmuirA">Langmuir <c>a</c> coefficient (kg/kg).</param>
    /// <param name="langmuirB">Langmuir <c>b</c> coefficient (m³/kg).</param>
    /// <param name="concentration">Mobile-phase polymer concentration.</param>
    /// <returns>Retardation factor <c>R = 1 + ((1-φ)·ρ_rock/φ)·(a/(1+b·C))</c>.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Thrown when porosity is &lt;= 0 (the factor is undefined) or any
    /// other input is out of bounds.
    /// </exception>
    public static double DelayFactor(
        Porosity porosity,
        Density rockDensity,
        double langmuirA,
        double langmuirB,
        PolymerConcentration concentration)
    {
        return 1.0 + AdsorptionDelayPoreVolumes(
            porosity,
            rockDensity,
            langmuirA,
            langmuirB,
            concentration);
    }

    /// <summary>
    /// Returns the adsorption-delay contribution in pore volumes. This excludes
    /// the unit "one pore volume has already been injected" term, making it
    /// easier to apply adsorption and inaccessible pore volume without double
    /// counting the same physics.
    /// </summary>
    /// <param name="porosity">Total rock porosity.</param>
    /// <param name="rockDensity">Rock bulk density.</param>
    /// <param name="langmuirA">Langmuir <c>a</c> coefficient.</param>
    /// <param name="langmuirB">Langmuir <c>b</c> coefficient.</param>
    /// <param name="concentration">Mobile-phase polymer concentration.</param>
    /// <returns>Adsorption-only delay contribution in pore volumes.</returns>
    public static double AdsorptionDelayPoreVolumes(
        Porosity porosity,
        Density rockDensity,
        double langmuirA,
        double langmuirB,
        PolymerConcentration concentration)
    {
        // Porosity must be strictly positive because it divides the result; a zero fraction would
        // divide by zero.
        PorosityBounds.Positive.Validate(porosity.Fraction, $"{nameof(porosity)}.{nameof(porosity.Fraction)}");
        DensityBounds.Any.Validate(rockDensity, nameof(rockDensity));
        PolymerBounds.LangmuirCoefficient.Validate(langmuirA, nameof(langmuirA));
        PolymerBounds.LangmuirCoefficient.Validate(langmuirB, nameof(langmuirB));
        PolymerBounds.Concentration.Validate(concentration, nameof(concentration));

        double phi = porosity.Fraction;
        // This is ByLangmuir's n divided by C, so it stays finite at C = 0, where it equals a.
        double adsorbed = langmuirA / (1.0 + langmuirB * concentration.KgPerM3);
        // With ρ = 2650, φ = 0.2, a = 0.0001 and b = 0, the result is 2650 · 0.8 / 0.2 · 0.0001 =
        // 1.06 pore volumes.
        return rockDensity.KgPerM3 * (1.0 - phi) / phi * adsorbed;
    }

    /// <summary>
    /// Polymer breakthrough time point in pore volumes: inaccessible pore
    /// volume trails injection, while adsorption delay adds the retained
    /// polymer tail ahead of the effluent boundary.
    /// </summary>
    /// <param name="porosity">Total rock porosity.</param>
    /// <param name="inaccessiblePoreVolume">Inaccessible pore-volume fraction.</param>
    /// <param name="rockDensity">Rock bulk density.</param>
    /// <param name="langmuirA">Langmuir <c>a</c> coefficient.</param>
    /// <param name="langmuirB">Langmuir <c>b</c> coefficient.</param>
    /// <param name="concentration">Mobile-phase polymer concentration.</param>
    /// <returns>Polymer breakthrough in pore volumes.</returns>
    public static double PolymerBreakthroughPoreVolumes(
        Porosity porosity,
        double inaccessiblePoreVolume,
        Density rockDensity,
        double langmuirA,
        double langmuirB,
        PolymerConcentration concentration)
    {
        // Only this input is checked here; the callee validates porosity, density, coefficients
        // and concentration.
        PolymerBounds.InaccessiblePoreVolume.Validate(inaccessiblePoreVolume, nameof(inaccessiblePoreVolume));

        double adsorptionDelay = AdsorptionDelayPoreVolumes(
            porosity,
            rockDensity,
            langmuirA,
            langmuirB,
            concentration);
        // The adsorption-only term is used so the unit pore volume is counted once. Inaccessible
        // pore volume brings breakthrough earlier, and adsorption delays it. For example, 1 − 0.1
        // + 1.06 = 1.96 pore volumes.
        return 1.0 - inaccessiblePoreVolume + adsorptionDelay;
    }
}
