namespace Mimebex.Engineering.Thermodynamics.Eos.Construction;

/// <summary>A named assay constituent and its mole fraction.</summary>
public sealed class DefinedAssayComponent
{
    public required string Name { get; init; }

    /// <summary>
    /// Summed with cuts and plus; the total must be 1 within 1e-6.
    /// </summary>
    public required double MoleFraction { get; init; }
}
