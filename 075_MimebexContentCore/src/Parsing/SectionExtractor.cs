using System.Text.RegularExpressions;

namespace Mimebex.Content.Core.Parsing;

/// <summary>
/// Splits a markdown body into its top-level <c>## SectionName</c> blocks
/// while preserving source order.
/// </summary>
public static partial class SectionExtractor
{
	/// <summary>
	/// Returns top-level <c>## Name</c> blocks in source order, or an empty
	/// list when <paramref name="body"/> is empty or has no section
	/// headings.
	/// </summary>
	public static IReadOnlyList<ContentSection> Extract(string body)
	{
		if (string.IsNullOrWhiteSpace(body)) return Array.Empty<ContentSection>();

		var sections = new List<ContentSection>();
		foreach (Match match in SectionRegex().Matches(body))
		{
			// Repeated section names are all kept, in order.
			var name = match.Groups["name"].Value.Trim();
			var content = match.Groups["content"].Value.Trim();
			sections.Add(new ContentSection(name, content));
		}
		return sections;
	}

	/// <summary>
	/// "### Sub" does not match "##\s", so it neither starts nor ends a section and stays in the
	/// content. Text before the first "##" heading is dropped.
	/// </summary>
	[GeneratedRegex(
		@"^##\s+(?<name>[^\n]+?)\s*\n(?<content>.*?)(?=^##\s|\z)",
		RegexOptions.Multiline | RegexOptions.Singleline)]
	private static partial Regex SectionRegex();
}
