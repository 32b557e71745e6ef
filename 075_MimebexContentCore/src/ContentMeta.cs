using System.Collections.Immutable;

namespace Mimebex.Content.Core;

/// <summary>
/// Minimum metadata every content node must carry: a non-empty
/// <see cref="Cid"/> and <see cref="Hub"/>.
/// </summary>
public class ContentMeta
{
	/// <summary>Structured content ID, e.g. <c>po.fn.INDEXING.SEQUENCE</c>.</summary>
	public required string Cid { get; init; }

	/// <summary>Hub extracted from the ID, e.g. <c>INDEXING</c>, <c>SEQUENCE</c>, <c>UTILITY</c>.</summary>
	public required string Hub { get; init; }

	/// <summary>Zero or more free-form tags. Empty list when the field is absent.</summary>
	public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();

	/// <summary>
	/// Type-specific facets from the <c>facets:</c> frontmatter field.
	/// What facets mean depends on <see cref="ContentType"/>:
	/// <list type="bullet">
	///   <item><c>Workbook</c>: <c>visibility=Enterprise</c></item>
	///   <item><c>HelpDoc</c>: <c>type=checklist|training|guide|task|reference</c>, <c>difficulty=Level-N</c></item>
	/// </list>
	/// </summary>
	public IReadOnlyDictionary<string, string> Facets { get; init; } = EmptyFacets;

	/// <summary>Shared empty facets instance — avoids allocating a new dictionary when no facets are defined.</summary>
	public static readonly IReadOnlyDictionary<string, string> EmptyFacets =
		ImmutableDictionary<string, string>.Empty;
}
