namespace Mimebex.Taxonomy;

/// <summary>
/// Taxonomy folder node with child nodes and linked library
/// items, all sharing one global slug namespace.
/// </summary>
public sealed record TaxonomyNode
{
  public required string Slug { get; init; }

  public required string Label { get; init; }

  public string Description { get; init; } = string.Empty;

  public required int Level { get; init; }

  public required int Order { get; init; }

  public IReadOnlyList<TaxonomyNode> Children { get; init; }
    = [];

  public IReadOnlyList<TaxonomyItem> Items { get; init; }
    = [];

  /// <summary>
  /// Enumerates this folder and all of its descendants.
  /// </summary>
  public IEnumerable<TaxonomyNode> DescendantsAndSelf()
  {
    // Pre-order: a node comes before its descendants, and siblings keep list order. The
    // repository's first-wins lookups rely on this.
    yield return this;
    foreach (TaxonomyNode child in Children)
    {
      // Recursion depth follows tree depth.
      foreach (TaxonomyNode node in child.DescendantsAndSelf())
      {
        yield return node;
      }
    }
  }

  /// <summary>
  /// Enumerates every item linked in this folder and all of
  /// its descendants.
  /// </summary>
  public IEnumerable<TaxonomyItem> AllItems()
    => DescendantsAndSelf().SelectMany(n => n.Items);
}
