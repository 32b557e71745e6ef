namespace Mimebex.Content.Core.Graph;

/// <summary>
/// The loaded form of one content document. Metadata from the frontmatter,
/// plus function references found in the body.
/// </summary>
public sealed class ContentEntry
{
	/// <summary>
	/// Type and Hub are stored next to Id, and nothing here checks that they agree with it.
	/// </summary>
	public required ContentId Id { get; init; }
	public required ContentType Type { get; init; }
	public required string Hub { get; init; }
	public IReadOnlyList<string> Tags { get; init; } = Array.Empty<string>();
	public IReadOnlyDictionary<string, string> Facets { get; init; } = ContentMeta.EmptyFacets;
	public IReadOnlyList<string> FunctionReferences { get; init; } = Array.Empty<string>();

	/// <summary>Title of this entry. Empty when unknown.</summary>
	public string Title { get; init; } = "";

	/// <summary>URL-safe slug of this entry. Empty when unknown.</summary>
	public string Slug { get; init; } = "";

	/// <summary>The markdown body after frontmatter is stripped.</summary>
	public required string SourceContent { get; init; }

	/// <summary>
	/// An entry with a default Id returns null here.
	/// </summary>
	public override string ToString() => Id.Raw;
}
