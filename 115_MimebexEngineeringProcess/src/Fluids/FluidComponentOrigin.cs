namespace Mimebex.Engineering.Process.Fluids;

/// <summary>
/// Where a column of <c>CubicFluidPackage.Components</c> came from.
/// </summary>
/// <remarks>
/// <para>
/// A pseudo-component is a label, not a measurement; recording its lumping preserves the assay's
/// context and its characterisation's name, and nothing more.
/// </para>
/// </remarks>
/// <param name="Name">The column's name.</param>
/// <param name="Source">Where the column came from.</param>
/// <param name="PlusFraction">
/// The plus fraction's name when this column is one of its splits the assay's result expands to
/// — <c>null</c> for every other column.
/// </param>
public sealed record FluidComponentOrigin(
    string Name,
    FluidComponentSource Source,
    string? PlusFraction = null);
