namespace Mimebex.Taxonomy;

/// <summary>
/// A taxonomy node paired with a count.
/// </summary>
public sealed record TaxonomyCount(
  TaxonomyNode Node,
  int Count);
