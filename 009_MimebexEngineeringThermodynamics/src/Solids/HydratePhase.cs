using System.Collections.Immutable;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// A hydrate particulate phase — crystalline water cages enclosing guest molecules.
/// </summary>
/// <param name="Form">The phase's form.</param>
/// <param name="Composition">AVERAGE molar amounts of the unit cell — water, then guests.</param>
/// <param name="ChemicalPotentialGaps">
/// Guest gaps: the guest's van der Waals–Platteeuw reference term MINUS its fugacity.
/// Water's gap is implied as 0 (the phase's defining component); see
/// <see cref="Solid.HydrateGibbsMinimumStrategy"/> for the convention.
/// </param>
/// <param name="Structure">The cage structure.</param>
/// <param name="SmallCavityOccupancy">
/// Per-guest small-cavity occupancy θ_s, indexed by the guest's position in the guests-only
/// array; EMPTY for the ice form, zero where the guest has no small-cavity term.
/// </param>
/// <param name="LargeCavityOccupancy">Per-guest large-cavity occupancy θ_l, on the same conventions.</param>
/// <param name="WaterLnFugacity">
/// ln f_w at the converged state.
/// </param>
public sealed record HydratePhase(
    string Form,
    ImmutableArray<double> Composition,
    ImmutableArray<double> ChemicalPotentialGaps,
    HydrateStructure Structure,
    ImmutableArray<double> SmallCavityOccupancy,
    ImmutableArray<double> LargeCavityOccupancy,
    double WaterLnFugacity) : SolidPhase(Form, Composition, ChemicalPotentialGaps);
