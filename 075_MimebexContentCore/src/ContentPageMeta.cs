namespace Mimebex.Content.Core;

/// <summary>
/// Frontmatter fields shared by every routable content type (HelpDoc,
/// LambdaDoc, TheoryDoc, Workbook). Function Reference uses a plain
/// <see cref="ContentMeta"/> node without this page-specific data.
/// </summary>
public class ContentPageMeta : ContentMeta
{
	/// <summary>Page title shown in navigation and headings.</summary>
	public required string Title { get; init; }

	/// <summary>Meta description / listing summary.</summary>
	public required string Description { get; init; }

	/// <summary>
	/// URL segment for the page under its type route, e.g. <c>index-and-match-two-way</c>.
	/// Unique per type.
	/// </summary>
	public required string Slug { get; init; }
}
