namespace Mimebex.PO.Taxonomy;

/// <summary>
/// Marks this assembly for <see cref="ServiceCollectionExtensions.AddPOTaxonomy"/>: the embedded
/// taxonomy documents are read from the assembly that holds this type.
/// </summary>
internal static class AddPOTaxonomyAnchor
{
}
