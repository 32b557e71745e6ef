/*
 * Builds a taxonomy forest from markdown resources embedded in an assembly and answers lookups
 * over it. Nothing is read until a getter is first called. The roots load lazily through the
 * parser, and the slug and item indexes are each built lazily from those roots on their first use.
 * Both indexes ignore case and keep the first node seen for a key.
 */
using System.Reflection;
using System.Text;
using Mimebex.Taxonomy;

namespace Mimebex.Taxonomy;

/// <summary>
/// Taxonomy repository loaded from embedded markdown resources
/// within a specified assembly and resource prefix.
/// </summary>
public sealed class EmbeddedMarkdownTaxonomyRepository
  : ITaxonomyRepository
{
  private readonly Lazy<IReadOnlyList<TaxonomyNode>> _roots;
  private readonly Lazy<Dictionary<string, TaxonomyNode>> _bySlug;
  private readonly Lazy<Dictionary<string, TaxonomyNode>> _byItem;

  public EmbeddedMarkdownTaxonomyRepository(
    TaxonomyParser parser,
    Assembly assembly,
    string resourcePrefix)
  {
    // Deferred so that construction does no resource reading. The index lambdas below read
    // _roots.Value, so the first lookup of any kind also triggers the load.
    _roots = new(() => Load(
      parser,
      assembly,
      resourcePrefix));
    _bySlug = new(() =>
    {
      Dictionary<string, TaxonomyNode> map = new(
        StringComparer.OrdinalIgnoreCase);
      foreach (TaxonomyNode node in
        _roots.Value.SelectMany(r =>
          r.DescendantsAndSelf()))
      {
        // Walks the roots in their sorted order, each one depth-first, so a repeated slug keeps
        // the earliest node and later ones can't be reached by slug.
        map.TryAdd(node.Slug, node);
      }
      return map;
    });
    _byItem = new(() =>
    {
      Dictionary<string, TaxonomyNode> map = new(
        StringComparer.OrdinalIgnoreCase);
      foreach (TaxonomyNode node in
        _roots.Value.SelectMany(r =>
          r.DescendantsAndSelf()))
      {
        foreach (TaxonomyItem item in node.Items)
        {
          map.TryAdd(item.Id, node);
        }
      }
      return map;
    });
  }

  public IReadOnlyList<TaxonomyNode> GetRoots() => _roots.Value;

  public TaxonomyNode? GetBySlug(string slug)
    => string.IsNullOrWhiteSpace(slug)
      ? null
      : _bySlug.Value.GetValueOrDefault(slug);

  public TaxonomyNode? GetByItem(string itemId)
    => string.IsNullOrWhiteSpace(itemId)
      ? null
      : _byItem.Value.GetValueOrDefault(itemId);

  private static IReadOnlyList<TaxonomyNode> Load(
    TaxonomyParser parser,
    Assembly assembly,
    string resourcePrefix)
  {
    List<TaxonomyNode> roots = [];
    foreach (string name in assembly.GetManifestResourceNames())
    {
      if (!name.StartsWith(
            resourcePrefix,
            StringComparison.OrdinalIgnoreCase)
        || !name.EndsWith(
            ".md",
            StringComparison.OrdinalIgnoreCase))
      {
        continue;
      }
      using Stream? stream = assembly.GetManifestResourceStream(name);
      if (stream is null)
      {
        continue;
      }
      using StreamReader reader = new(stream, Encoding.UTF8);
      TaxonomyNode? root = parser.Parse(reader.ReadToEnd());
      if (root is not null)
      {
        roots.Add(root);
      }
    }
    // Roots sort by Order, then by Label ignoring case. For example, two roots of Order 0 labelled
    // "beta" and "Alpha" come out Alpha first.
    return roots
      .OrderBy(r => r.Order)
      .ThenBy(r => r.Label, StringComparer.OrdinalIgnoreCase)
      .ToList();
  }
}
