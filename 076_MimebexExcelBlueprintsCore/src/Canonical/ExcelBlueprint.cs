using Mimebex.Content.Core;

namespace Mimebex.Excel.Blueprints.Core.Canonical;

/// <summary>
/// Represents a blueprint document parsed from a Markdown file.
/// Combines YAML frontmatter metadata with embedded grid data.
/// </summary>
public sealed class ExcelBlueprint : ContentPage<ExcelBlueprintMetadata>
{
	/// <summary>
	/// Gets the unique blueprint identifier.
	/// For multi-file blueprints, this is the parent folder name.
	/// For single-file blueprints, this is the filename without extension.
	/// </summary>
	public required string Id { get; init; }

	/// <summary>
	/// Gets the rendered documentation content.
	/// </summary>
	public required ExcelBlueprintDocs Docs { get; init; }

	/// <summary>
	/// Gets the Excel worksheet data definition.
	/// </summary>
	public required ExcelBlueprintSheet Sheet { get; init; }
}

/// <summary>
/// Represents documentation content.
/// </summary>
public sealed class ExcelBlueprintDocs
{
	/// <summary>
	/// Gets the documentation title.
	/// </summary>
	public string Title { get; init; } = string.Empty;

	/// <summary>
	/// Gets the documentation export description.
	/// </summary>
	public string Description { get; init; } = string.Empty;

	/// <summary>
	/// Gets the markdown file content of readme.md.
	/// </summary>
	public string? Workflow { get; init; }

	/// <summary>
	/// Gets the markdown file content of notes.md.
	/// </summary>
	public string? Notes { get; init; }
}

/// <summary>
/// Extension methods for <see cref="ExcelBlueprintDocs"/>.
/// </summary>
public static class ExcelBlueprintDocsExtensions
{
	/// <summary>
	/// Combines documentation and notes into a display description.
	/// </summary>
	/// <param name="docs">The documentation object.</param>
	/// <returns>The description and notes combined, or just one if the other is empty.</returns>
	public static string ToDisplayDescription(this ExcelBlueprintDocs docs)
	{
		// A null or empty Notes returns Description alone, which avoids a trailing separator. The
		// result can still be empty.
		if (string.IsNullOrEmpty(docs.Notes))
			return docs.Description;

		// A blank line separates the two, so "Intro" and "Tips" give "Intro\n\nTips".
		if (!string.IsNullOrEmpty(docs.Description))
			return docs.Description + "\n\n" + docs.Notes;

		// Reached only when Notes has text and Description is empty.
		return docs.Notes;
	}
}

/// <summary>
/// Represents a single cell of a blueprint worksheet.
/// </summary>
public sealed class ExcelBlueprintCell
{
	public string? SheetName { get; init; }
	public required int Row { get; init; }
	public required int Column { get; init; }
	public required string Value { get; init; }

	/// <summary>
	/// Only the first character is checked, so " =A1" is not a formula but a literal text value
	/// starting with '=' is. Value is required, so no null check is needed.
	/// </summary>
	public bool IsFormula
		=> Value.StartsWith('=');

	public string? Format { get; init; }
}
