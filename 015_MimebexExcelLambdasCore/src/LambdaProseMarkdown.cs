namespace Mimebex.Excel.Lambdas.Core;

using System.Text.RegularExpressions;
using Mimebex.Content.Core;
using Mimebex.Content.Core.Parsing;

/// <summary>
/// Reads a lambda authoring page: cid-keyed YAML frontmatter (hub, tags, facets) plus the
/// canonical lambda sections (Description, Parameters, Test Cases, Workflow, Notes).
/// </summary>
public sealed partial class LambdaProseMarkdown
{
    /// <summary>
    /// Parses a lambda authoring page; <c>null</c> if no frontmatter or no cid.
    /// </summary>
    public static Fields Parse(string markdownContent)
    {
        if (string.IsNullOrWhiteSpace(markdownContent))
        {
            return null;
        }

        // Multiline `$` matches only before "\n", so CRLF line ends would leave "\r" inside regex
        // captures and section text.
        markdownContent = markdownContent.Replace("\r\n", "\n", StringComparison.Ordinal);

        ContentMeta meta;
        string bodyMarkdown;
        try
        {
            (meta, bodyMarkdown) = FrontmatterParser.ParseWithBody(markdownContent);
        }
        catch
        {
            // Any frontmatter parse failure means the page is unreadable, so it yields null rather
            // than throwing.
            return null;
        }

        if (meta is null || string.IsNullOrWhiteSpace(meta.Cid))
        {
            return null;
        }

        // Section names compare case-insensitively, and only the first of any repeated section is
        // kept; ToDictionary would otherwise throw on the duplicate key.
        var sections = SectionExtractor.Extract(bodyMarkdown)
            .GroupBy(section => section.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First().Content, StringComparer.OrdinalIgnoreCase);
        // `#\s+` needs whitespace after a single '#', so "## Sub" never matches; the first level-1
        // heading wins, and the cid is the fallback title.
        var titleMatch = HeadingRegex().Match(bodyMarkdown);

        return new Fields(
            meta.Cid.Trim(),
            ReadSlug(markdownContent),
            titleMatch.Success ? titleMatch.Groups["title"].Value.Trim() : meta.Cid.Trim(),
            meta.Hub,
            meta.Tags,
            meta.Facets ?? ContentMeta.EmptyFacets,
            Section(sections, "Description"),
            ParseParameters(Section(sections, "Parameters")),
            ParseTestCases(Section(sections, "Test Cases")),
            Section(sections, "Workflow"),
            Section(sections, "Notes"));
    }

    /// <summary>
    /// Reads the page's own <c>slug</c> line directly off the raw frontmatter — without going
    /// through the strongly-typed <see cref="ContentMeta"/>. Empty when the page has no slug
    /// line at all.
    /// </summary>
    private static string ReadSlug(string markdownContent)
    {
        var frontmatter = FrontmatterParser.ExtractRaw(markdownContent).Yaml;
        if (string.IsNullOrWhiteSpace(frontmatter))
        {
            return string.Empty;
        }

        // Anchored at line start, so an indented `slug:` under a nested key is not read; only the
        // first match counts.
        var match = SlugLineRegex().Match(frontmatter);
        // Surrounding quotes are dropped: `slug: "sum-range"` gives sum-range.
        return match.Success ? match.Groups["slug"].Value.Trim().Trim('"', '\'') : string.Empty;
    }

    /// <summary>
    /// A missing section reads as an empty string, never null.
    /// </summary>
    private static string Section(
        IReadOnlyDictionary<string, string> sections,
        string name) =>
        sections.TryGetValue(name, out var content)
            ? content.Trim()
            : string.Empty;

    private static IReadOnlyList<Parameter> ParseParameters(string section) =>
        TableRows(section, 3)
            .Select(cells => new Parameter(cells[0], cells[1], cells[2]))
            .ToList();

    private static IReadOnlyList<TestCase> ParseTestCases(string section) =>
        TableRows(section, 3)
            .Select(cells => new TestCase(cells[0], cells[1], cells[2]))
            .ToList();

    /// <summary>
    /// Rows with fewer cells than required are dropped; extra cells are ignored.
    /// </summary>
    private static IEnumerable<string[]> TableRows(string section, int columns) =>
        MarkdownTable.Rows(section).Where(cells => cells.Length >= columns);

    [GeneratedRegex("^#\\s+(?<title>.+)$", RegexOptions.Multiline)]
    private static partial Regex HeadingRegex();

    [GeneratedRegex(@"^slug:\s*(?<slug>.+?)\s*$", RegexOptions.Multiline)]
    private static partial Regex SlugLineRegex();

    /// <summary>One parameter row from the Parameters section.</summary>
    public sealed record Parameter(string Name, string Unit, string Description);

    /// <summary>One example row from the Test Cases section.</summary>
    public sealed record TestCase(string Invocation, string Expected, string Tolerance);

    /// <summary>A page's parsed identity and sections.</summary>
    public sealed record Fields(
        string Id,
        string Slug,
        string Title,
        string Hub,
        IReadOnlyList<string> Tags,
        IReadOnlyDictionary<string, string> Facets,
        string Description,
        IReadOnlyList<Parameter> Parameters,
        IReadOnlyList<TestCase> TestCases,
        string Workflow,
        string Notes);
}
