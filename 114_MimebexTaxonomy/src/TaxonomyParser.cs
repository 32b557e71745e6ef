/*
 * Turns one markdown document into a single TaxonomyNode tree. Parse reads the YAML frontmatter to
 * form the level-1 root. ReadBody then scans the body line by line, tracking the current folder
 * and the latest level-2 folder, and routes each line to a new heading folder, a linked item or
 * the current folder's description. NodeBuilder holds this mutable state until Build turns it into
 * immutable nodes at the end.
 */
using System.Text;
using System.Text.RegularExpressions;
using Mimebex.Content.Core.Parsing;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Mimebex.Taxonomy;

/// <summary>
/// Parses a taxonomy markdown file into a taxonomy tree:
/// YAML frontmatter describes the root, H2/H3 headings form
/// folders, other lines form folder descriptions, and bullets
/// of the form "- fn:Id", "- bp:Id" or "- lm:Id" reference
/// linked library content.
/// </summary>
public sealed partial class TaxonomyParser
{
  public TaxonomyNode? Parse(string? markdown)
  {
    if (string.IsNullOrWhiteSpace(markdown))
    {
      return null;
    }
    (string? yaml, string body) = FrontmatterParser
      .ExtractRaw(markdown)!;
    // A document without frontmatter, or whose YAML fails to deserialize or lacks a title, yields
    // null rather than a root.
    if (yaml is null)
    {
      return null;
    }
    // Camel case maps YAML keys such as title and order onto RootYaml, and unknown keys are
    // ignored rather than failing.
    IDeserializer deserializer = new DeserializerBuilder()
      .WithNamingConvention(CamelCaseNamingConvention.Instance)
      .IgnoreUnmatchedProperties()
      .Build();
    RootYaml? root;
    try
    {
      root = deserializer.Deserialize<RootYaml>(yaml);
    }
    catch
    {
      return null;
    }
    if (root is null || string.IsNullOrWhiteSpace(root.Title))
    {
      return null;
    }
    NodeBuilder builder = new(
      string.IsNullOrWhiteSpace(root.Slug)
        ? TaxonomySlug.From(root.Title)
        : root.Slug,
      root.Title,
      level: 1,
      order: root.Order);
    ReadBody(body ?? string.Empty, builder);
    return builder.Build();
  }

  private static void ReadBody(string body, NodeBuilder root)
  {
    NodeBuilder current = root;
    NodeBuilder? subfolder = null;
    // Splitting on '\n' and trimming a trailing '\r' handles both LF and CRLF files. Blank lines
    // and level-1 headings are dropped.
    foreach (string raw in body.Split('\n'))
    {
      string line = raw.TrimEnd('\r').Trim();
      if (line.Length == 0 || line.StartsWith("# ", StringComparison.Ordinal))
      {
        continue;
      }
      if (line.StartsWith("### ", StringComparison.Ordinal))
      {
        NodeBuilder parent = subfolder ?? root;
        // A level-3 heading nests under the latest level-2 folder, or under the root if none has
        // appeared yet. It takes its parent's child count as its order, so siblings are numbered
        // 0, 1, 2.
        current = parent.AddChild(
          ParseHeading(line[4..], 3, parent.ChildCount));
        continue;
      }
      if (line.StartsWith("## ", StringComparison.Ordinal))
      {
        // Level-2 headings always attach to the root and become the parent for the level-3
        // headings that follow.
        subfolder = root.AddChild(
          ParseHeading(line[3..], 2, root.ChildCount));
        current = subfolder;
        continue;
      }
      TaxonomyItem? item = ParseItem(line, current.ItemCount);
      if (item is not null)
      {
        current.AddItem(item);
        continue;
      }
      // Any other line, including a bullet without a known prefix, joins the current folder's
      // description.
      current.AppendDescription(line);
    }
  }

  private static NodeBuilder ParseHeading(
    string text,
    int level,
    int order)
  {
    string raw = text.Trim();
    string? idOverride = null;
    // A trailing {#slug} overrides the derived slug: "Data Tools {#data-tools}" gives slug
    // "data-tools" and label "Data Tools". Only lowercase letters, digits and hyphens match.
    Match match = SlugOverrideRegex().Match(raw);
    if (match.Success)
    {
      idOverride = match.Groups["slug"].Value;
      raw = raw[..match.Index].Trim();
    }
    string id = string.IsNullOrWhiteSpace(idOverride)
      ? TaxonomySlug.From(raw)
      : idOverride;
    return new NodeBuilder(id, raw, level, order);
  }

  private static TaxonomyItem? ParseItem(
    string line,
    int order)
  {
    if (!line.StartsWith("- ", StringComparison.Ordinal))
    {
      return null;
    }
    string text = line[2..].Trim();
    // Prefixes ignore case and the id is trimmed, so "- FN: Foo" gives a Function item with id
    // "Foo".
    if (text.StartsWith("fn:", StringComparison.OrdinalIgnoreCase))
    {
      return new TaxonomyItem(
        text[3..].Trim(),
        TaxonomyItemKind.Function,
        order);
    }
    if (text.StartsWith("bp:", StringComparison.OrdinalIgnoreCase))
    {
      return new TaxonomyItem(
        text[3..].Trim(),
        TaxonomyItemKind.Blueprint,
        order);
    }
    if (text.StartsWith("lm:", StringComparison.OrdinalIgnoreCase))
    {
      return new TaxonomyItem(
        text[3..].Trim(),
        TaxonomyItemKind.Lambda,
        order);
    }
    return null;
  }

  private sealed class RootYaml
  {
    public string? Slug { get; set; }

    public string? Title { get; set; }

    public int Order { get; set; }
  }

  private sealed class NodeBuilder
  {
    private string _slug;
    private string _label;
    private int _level;
    private int _order;
    private readonly List<NodeBuilder> _children;
    private readonly List<TaxonomyItem> _items;
    private readonly StringBuilder _description;

    public NodeBuilder(
      string slug,
      string label,
      int level,
      int order)
    {
      _slug = slug;
      _label = label;
      _level = level;
      _order = order;
      _children = [];
      _items = [];
      _description = new();
    }

    public int ChildCount => _children.Count;

    public int ItemCount => _items.Count;

    public NodeBuilder AddChild(NodeBuilder child)
    {
      _children.Add(child);
      return child;
    }

    public void AddItem(TaxonomyItem item)
    {
      _items.Add(item);
    }

    public void AppendDescription(string line)
    {
      if (_description.Length > 0)
      {
        _description.Append(' ');
      }
      _description.Append(line);
    }

    /// <summary>
    /// Builds children recursively, so calling Build on the root materialises the whole subtree.
    /// </summary>
    public TaxonomyNode Build()
      => new()
      {
        Slug = _slug,
        Label = _label,
        Description = _description.ToString(),
        Level = _level,
        Order = _order,
        Children = _children.Select(c => c.Build()).ToList(),
        Items = _items
      };
  }

  [GeneratedRegex(@"\{#(?<slug>[a-z0-9\-]+)\}\s*$")]
  private static partial Regex SlugOverrideRegex();
}
