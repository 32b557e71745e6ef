using System.Collections.Immutable;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// A solid phase observed at equilibrium with a fluid state, expressed as how each component of
/// the state differs from the corresponding solid-side chemical potential.
/// </summary>
/// <param name="Form">What this solid is; <see langword="null"/> until someone identifies it.</param>
/// <param name="Composition">Composition of the solid, per component.</param>
/// <param name="ChemicalPotentialGaps">Solid-side chemical potential of each component minus its
/// fluid-side value.</param>
public record SolidPhase(
    string? Form,
    ImmutableArray<double> Composition,
    ImmutableArray<double> ChemicalPotentialGaps)
{
    /// <summary>
    /// Σᵢ zᵢ Δμᵢ over the components present in the solid (zᵢ &gt; 0).
    /// </summary>
    public double Margin
    {
        get
        {
            var margin = 0.0;

            // ChemicalPotentialGaps must be at least as long as Composition, or indexing throws;
            // an empty composition gives zero.
            for (var i = 0; i < Composition.Length; i++)
            {
                // Zero or negative fractions skip their gaps: composition [0.8, 0.2, 0] with gaps
                // [-1, 2, 5] gives -0.4.
                if (Composition[i] > 0.0)
                    margin += Composition[i] * ChemicalPotentialGaps[i];
            }

            return margin;
        }
    }
}
