using System.Collections.Immutable;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// The Ice Ih solid: pure water.
/// </summary>
/// <remarks>
/// <para>Its composition is the shared <see cref="SolidPhase.Composition"/>, the pure unit vector
/// on water among the components. <see cref="WaterLnFugacity"/> is the liquid-reference water
/// fugacity the phase was evaluated with.</para>
/// </remarks>
public sealed record IcePhase(
    string Form,
    ImmutableArray<double> Composition,
    ImmutableArray<double> ChemicalPotentialGaps,
    double WaterLnFugacity)
    : SolidPhase(Form, Composition, ChemicalPotentialGaps);
