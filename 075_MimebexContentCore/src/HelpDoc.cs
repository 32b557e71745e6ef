namespace Mimebex.Content.Core;

/// <summary>A resolved HelpDoc ready for consumption.</summary>
public sealed class HelpDoc : ContentPage<HelpDocMeta>
{
	/// <summary>
	/// Body is set separately from the inherited SourceContent, and nothing here keeps the two in
	/// step.
	/// </summary>
	public required string Body { get; init; }
}

/// <summary>Frontmatter for a HelpDoc (guides, tasks, training, checklists, tutorials).</summary>
public sealed class HelpDocMeta : ContentPageMeta
{
	/// <summary>
	/// <c>checklist</c> | <c>training</c> | <c>guide</c> | <c>task</c> | <c>reference</c>.
	/// Defaults to <c>"guide"</c>.
	/// </summary>
	public string Type { get; init; } = "guide";

	/// <summary>Numeric sort order within its category. Defaults to 999.</summary>
	public int Order { get; init; } = 999;

	/// <summary>
	/// Difficulty tier, e.g. <c>Level-2</c>. May be absent.
	/// </summary>
	public string? Difficulty { get; init; }
}
