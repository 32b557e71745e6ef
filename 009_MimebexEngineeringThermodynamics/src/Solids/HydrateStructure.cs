namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// The clathrate hydrate structures. The values index the structure tables of
/// <see cref="VdwpHydrate"/>, so StructureI stays 0 and StructureII 1.
/// </summary>
public enum HydrateStructure
{
    StructureI = 0,
    StructureII = 1,
}
