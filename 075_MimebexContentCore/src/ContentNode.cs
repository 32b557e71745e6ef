namespace Mimebex.Content.Core;

/// <summary>Base wrapper pairing validated metadata with the raw source text.</summary>
public class ContentNode<TMeta> where TMeta : ContentMeta
{
	/// <summary>
	/// Both members are required, so a node cannot be built without metadata and its source text.
	/// </summary>
	public required TMeta Metadata { get; init; }
	public required string SourceContent { get; init; }
}

/// <summary>A routable content page with site-navigation metadata.</summary>
/// <typeparam name="TMeta">
/// <see cref="ContentPageMeta"/> — HelpDoc, LambdaDoc, TheoryDoc, Workbook.
/// Function Reference uses <see cref="ContentNode{TMeta}"/> instead (no page route).
/// </typeparam>
public class ContentPage<TMeta> : ContentNode<TMeta> where TMeta : ContentPageMeta;
