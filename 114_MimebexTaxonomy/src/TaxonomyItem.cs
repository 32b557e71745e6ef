namespace Mimebex.Taxonomy;

/// <summary>
/// Linked library content referenced by a taxonomy markdown
/// file, decorating one of the catalog folders.
/// </summary>
public sealed record TaxonomyItem(
  string Id,
  TaxonomyItemKind Kind,
  int Order);
