using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos.Construction;

/// <summary>
/// Laboratory distillation assay on a mole-fraction basis: named constituents,
/// optional TBP cuts, and a plus fraction.
/// </summary>
public sealed class Assay
{
    /// <summary>Individually named constituents (N2, CO2, methane, …) sharing the basis.</summary>
    public required IReadOnlyList<DefinedAssayComponent> Defined { get; init; }

    /// <summary>Fraction carrying no molecular name, characterized by MW + specific gravity.</summary>
    public required PlusFraction Plus { get; init; }

    /// <summary>Optional atmospheric TBP cuts; empty for plus-only assays.</summary>
    public IReadOnlyList<TbpCut> TbpCuts { get; init; } = [];
}
