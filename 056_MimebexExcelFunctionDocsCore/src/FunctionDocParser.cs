/*
 * Parses a Markdown function-documentation file into a FunctionDoc. The file starts with YAML
 * frontmatter, followed by an optional "#" title and "##" sections. TryParse reads the frontmatter
 * with YamlDotNet and splits the body into named sections by regex. From those sections it builds
 * the syntax, the parameter list, the references, the theory and a brief description; parameters
 * whose names appear in brackets in the syntax are marked optional. It requires function (or the
 * default id), category, cid, hub and slug. A missing function or category returns at once, while
 * cid, hub and slug errors are collected and reported together. Parse wraps TryParse and drops the
 * errors, and the only instance state is the shared deserializer.
 */
using System.Text.RegularExpressions;

using Mimebex.Content.Core;

using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Mimebex.Excel.FunctionDocs.Core;

public sealed partial class FunctionDocParser : IFunctionDocParser
{
    /// <summary>
    /// Maps camelCase YAML keys such as "function" and "cid" onto the FunctionDocYaml properties.
    /// Keys with no matching property are skipped instead of failing, and the instance is reused by
    /// every TryParse call.
    /// </summary>
    private readonly IDeserializer _yamlDeserializer = new DeserializerBuilder()
        .WithNamingConvention(CamelCaseNamingConvention.Instance)
        .IgnoreUnmatchedProperties()
        .Build();

    /// <summary>
    /// Returns null on any failure and discards the messages, so callers that need the reasons
    /// should call TryParse.
    /// </summary>
    public FunctionDoc? Parse(string content, string defaultId)
    {
        _ = TryParse(content, defaultId, out var doc, out _);
        return doc;
    }

    /// <summary>
    /// Checks run in a fixed order: empty content, frontmatter, function name, category, then cid,
    /// hub and slug together. doc is non-null only when this returns true.
    /// </summary>
    public bool TryParse(string content, string defaultId, out FunctionDoc? doc, out IReadOnlyList<string> errors)
    {
        List<string> parseErrors = [];
        doc = null;

        if (string.IsNullOrWhiteSpace(content))
        {
            parseErrors.Add("Function documentation content is empty");
            errors = parseErrors;
            return false;
        }

        // Parse YAML frontmatter
        Match frontmatterMatch = FrontmatterRegex().Match(content);
        string bodyContent;
        FunctionDocYaml? frontmatter = null;

        if (frontmatterMatch.Success)
        {
            string yamlContent = frontmatterMatch.Groups["yaml"].Value;
            // frontmatterMatch.Length works as an offset because the match can only start at index
            // 0, so the body begins right after the closing "---" line.
            bodyContent = content[frontmatterMatch.Length..].Trim();

            try
            {
                // A YAML error is recorded and frontmatter stays null, which later fails the
                // category check, so the call still returns false.
                frontmatter = _yamlDeserializer.Deserialize<FunctionDocYaml>(yamlContent);
            }
            catch (Exception ex)
            {
                parseErrors.Add($"Failed to parse YAML frontmatter: {ex.Message}");
            }
        }
        else
        {
            parseErrors.Add("""
                Missing YAML frontmatter. Example:
                ---
                cid: po.fn.pvt.pb.standing
                hub: pvt
                tags: [oil, bubble-point]
                function: PO.PVT.Pb.ByStanding
                category: PO.PVT
                title: "PO.PVT.Pb.ByStanding"
                description: "Calculates bubble point pressure..."
                slug: po.fn.pvt.pb.standing
                ---
                """);

            // Without frontmatter, the whole content is scanned as the body, but category will be
            // null, so the call returns false with both messages.
            bodyContent = content;
        }

        // Function name comes from YAML frontmatter, falling back to the default id
        string? functionName = frontmatter?.Function ?? defaultId;
        // A function key present in the frontmatter wins over defaultId even when blank, so
        // "function: ''" fails here instead of falling back.
        if (string.IsNullOrWhiteSpace(functionName))
        {
            parseErrors.Add("""
                YAML frontmatter must include 'function' property. Example:
                ---
                cid: po.fn.pvt.pb.standing
                hub: pvt
                tags: [oil, bubble-point]
                function: PO.PVT.Pb.ByStanding
                category: PO.PVT
                title: "PO.PVT.Pb.ByStanding"
                description: "Calculates bubble point pressure..."
                slug: po.fn.pvt.pb.standing
                ---
                """);
            errors = parseErrors;
            return false;
        }

        // Parse title (optional) - defaults to function name
        Match titleMatch = TitleRegex().Match(bodyContent);
        // Used only when the frontmatter has no title. A body without a "# " heading falls back to
        // the function name.
        string title = titleMatch.Success ? titleMatch.Groups["title"].Value.Trim() : functionName;

        // Parse sections
        Dictionary<string, string> sections = ExtractSections(bodyContent);

        // Extract syntax from the syntax section
        string syntax = StripCodeFence(sections.GetValueOrDefault("syntax", "")).Trim();

        // Extract optional parameters from syntax brackets e.g. [BiasMode]
        HashSet<string> optionalNames = OptionalParameterRegex()
            .Matches(syntax)
            .Select(m => m.Groups["name"].Value)
            .ToHashSet(StringComparer.Ordinal);

        // Parse parameters table and merge optional flags
        List<FunctionDocParameter> parameters = ParseParametersTable(sections.GetValueOrDefault("parameters", ""))
          .Select(p => optionalNames.Contains(p.Name)
              ? new FunctionDocParameter
              {
                  Name = p.Name,
                  Description = p.Description,
                  Units = p.Units,
                  Type = p.Type,
                  IsOptional = true
              }
              : p)
          .ToList();

        // Parse references
        List<string> references = ParseReferences(sections.GetValueOrDefault("references", ""));

        // Theory section (optional)
        string? theory = sections.TryGetValue("theory", out var theoryContent) ? theoryContent.Trim() : null;

        // Description is the first paragraph
        string description = sections.GetValueOrDefault("description", "");
        // ExtractFirstParagraph returns null when the description is empty or begins with a
        // heading or bold label. In that case the whole description section becomes the brief.
        string briefDescription = ExtractFirstParagraph(description) ?? description;

        // Category is required from YAML frontmatter
        string? category = string.IsNullOrWhiteSpace(frontmatter?.Category)
            ? null
            : frontmatter.Category.Trim();

        // Also reached whenever the frontmatter was missing or failed to parse, so those inputs
        // always end here.
        if (category == null)
        {
            parseErrors.Add("""
                YAML frontmatter must include 'category' property. Example:
                ---
                cid: po.fn.pvt.pb.standing
                hub: pvt
                tags: [oil, bubble-point]
                function: PO.PVT.Pb.ByStanding
                category: PO.PVT
                title: "PO.PVT.Pb.ByStanding"
                description: "Calculates bubble point pressure..."
                slug: po.fn.pvt.pb.standing
                ---
                """);
            errors = parseErrors;
            return false;
        }

        // Unlike function and category, a missing cid, hub or slug does not return at once. Their
        // messages accumulate and are reported together below.
        if (string.IsNullOrWhiteSpace(frontmatter?.Cid))
        {
            parseErrors.Add("""
                YAML frontmatter must include 'cid' property. Example:
                ---
                cid: po.fn.pvt.pb.standing
                hub: pvt
                tags: [oil, bubble-point]
                function: PO.PVT.Pb.ByStanding
                category: PO.PVT
                title: "PO.PVT.Pb.ByStanding"
                description: "Calculates bubble point pressure..."
                slug: po.fn.pvt.pb.standing
                ---
                """);
        }

        if (string.IsNullOrWhiteSpace(frontmatter?.Hub))
        {
            parseErrors.Add("""
                YAML frontmatter must include 'hub' property. Example:
                ---
                cid: po.fn.pvt.pb.standing
                hub: pvt
                tags: [oil, bubble-point]
                function: PO.PVT.Pb.ByStanding
                category: PO.PVT
                title: "PO.PVT.Pb.ByStanding"
                description: "Calculates bubble point pressure..."
                slug: po.fn.pvt.pb.standing
                ---
                """);
        }

        if (string.IsNullOrWhiteSpace(frontmatter?.Slug))
        {
            parseErrors.Add("""
                YAML frontmatter must include 'slug' property. Example:
                ---
                cid: po.fn.pvt.pb.standing
                hub: pvt
                tags: [oil, bubble-point]
                function: PO.PVT.Pb.ByStanding
                category: PO.PVT
                title: "PO.PVT.Pb.ByStanding"
                description: "Calculates bubble point pressure..."
                slug: po.fn.pvt.pb.standing
                ---
                """);
        }

        // Only cid, hub or slug messages can be present here, because every earlier error has
        // already returned.
        if (parseErrors.Count > 0)
        {
            errors = parseErrors;
            return false;
        }

        // The frontmatter title overrides the "# " heading, which overrides the function name.
        // Facets are copied into a case-insensitive dictionary, and an absent or empty map uses
        // ContentMeta.EmptyFacets. SourceContent keeps the raw input, frontmatter included. The
        // "!" operators hold because null frontmatter has already returned at the category check.
        doc = new FunctionDoc
        {
            Id = functionName,
            Metadata = new FunctionDocMetadata
            {
                Function = functionName,
                Title = frontmatter?.Title ?? title,
                Category = category!,
                Tags = frontmatter?.Tags ?? [],
                Facets = frontmatter?.Facets is { Count: > 0 }
                    ? new Dictionary<string, string>(frontmatter.Facets, StringComparer.OrdinalIgnoreCase)
                    : ContentMeta.EmptyFacets,
                Description = briefDescription,
                Slug = frontmatter!.Slug,
                Cid = frontmatter.Cid,
                Hub = frontmatter.Hub,
            },
            Description = description,
            Syntax = syntax,
            Parameters = parameters,
            Theory = NullIfEmpty(theory),
            References = references,
            SourceContent = content,
            Source = FunctionDocSource.Markdown
        };
        errors = parseErrors;
        // This is always true here, since every error path returned false above.
        return parseErrors.Count == 0;
    }

    /// <summary>
    /// Each "## Word" heading starts a section that runs to the next line beginning with "##" (a
    /// "###" heading too) or to the end of the body. Multi-word headings do not match. Names are
    /// lower-cased, and a repeated heading replaces the earlier section.
    /// </summary>
    private static Dictionary<string, string> ExtractSections(string bodyContent)
    {
        Dictionary<string, string> sections = new(StringComparer.OrdinalIgnoreCase);

        foreach (Match match in SectionRegex().Matches(bodyContent))
        {
            string name = match.Groups["name"].Value.Trim().ToLowerInvariant();
            string content = match.Groups["content"].Value.Trim();
            sections[name] = content;
        }

        return sections;
    }

    /// <summary>
    /// The first line is the header, and the second is assumed to be the separator and skipped
    /// unchecked. Example: header "| Name | Description | Units |" gives nameIndex 0,
    /// descriptionIndex 1, unitsIndex 2 and typeIndex -1, so Type is null in every row.
    /// </summary>
    private static List<FunctionDocParameter> ParseParametersTable(string tableContent)
    {
        List<FunctionDocParameter> parameters = [];

        if (string.IsNullOrWhiteSpace(tableContent))
        {
            return parameters;
        }

        // Removing empty entries drops blank lines, so they cannot shift the header and separator
        // positions.
        string[] lines = tableContent.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length < 3)
        {
            return parameters; // Need header, separator, and at least one data row
        }

        // Parse header to find column indices
        string[] headers = ParseTableRow(lines[0]);
        int nameIndex = -1, descriptionIndex = -1, unitsIndex = -1, typeIndex = -1;

        for (int i = 0; i < headers.Length; i++)
        {
            string header = headers[i].Trim().ToLowerInvariant();
            // If the same header appears twice, the later column index wins.
            if (header == "name" || header == "parameter")
            {
                nameIndex = i;
            }
            else if (header == "description")
            {
                descriptionIndex = i;
            }
            else if (header == "units" || header == "unit")
            {
                unitsIndex = i;
            }
            else if (header == "type")
            {
                typeIndex = i;
            }
        }

        if (nameIndex < 0)
        {
            return parameters;
        }

        // Parse data rows (skip header and separator)
        for (int i = 2; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            // Lines that do not start with '|', such as notes after the table, are skipped.
            if (!line.StartsWith('|'))
            {
                continue;
            }

            string[] cells = ParseTableRow(line);
            // A row too short to hold the name column is dropped. Missing description, units or
            // type cells fall back to "" or null below.
            if (nameIndex >= cells.Length)
            {
                continue;
            }

            // Backticks are removed, so "`Pb`" and "Pb" give the same name. It must match a
            // bracketed syntax name exactly (ordinal) to become optional.
            string name = cells[nameIndex].Trim().Trim('`');
            if (string.IsNullOrEmpty(name))
            {
                continue;
            }

            parameters.Add(new FunctionDocParameter
            {
                Name = name,
                Description = descriptionIndex >= 0 && descriptionIndex < cells.Length
                    ? cells[descriptionIndex].Trim()
                    : "",
                Units = unitsIndex >= 0 && unitsIndex < cells.Length
                    ? NullIfEmpty(cells[unitsIndex].Trim())
                    : null,
                Type = typeIndex >= 0 && typeIndex < cells.Length
                    ? NullIfEmpty(cells[typeIndex].Trim())
                    : null
            });
        }

        return parameters;
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, a trimmed line is kept when it is non-empty
    /// without a leading dash, or when it is longer than two characters. Leading dashes and spaces
    /// are then stripped, so "- Standing correlation" becomes "Standing correlation" and a lone "-"
    /// is dropped.
    /// </summary>
    private static List<string> ParseReferences(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return [];
        }

        return [.. content.Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Trim())
            .Where(line => !string.IsNullOrEmpty(line) && !line.StartsWith('-') || line.Length > 2)
            .Select(line => line.TrimStart('-', ' '))];
    }

    /// <summary>
    /// Removes at most one leading and one trailing pipe, then splits on every '|'. For example, "|
    /// P | Pressure |" yields [" P ", " Pressure "], and cells keep their spaces for callers to
    /// trim.
    /// </summary>
    private static string[] ParseTableRow(string line)
    {
        // Split by | and trim each cell
        line = line.Trim();
        if (line.StartsWith('|'))
        {
            line = line[1..];
        }

        if (line.EndsWith('|'))
        {
            line = line[..^1];
        }

        return line.Split('|');
    }

    /// <summary>
    /// Joins the first paragraph's lines with single spaces. It stops at a blank line after text, at
    /// a heading or at a bold label line such as "**Note:**". Returns null when nothing comes before
    /// the stop.
    /// </summary>
    private static string? ExtractFirstParagraph(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Take text up to first blank line or heading
        string[] lines = text.Split('\n');
        List<string> paragraphLines = [];

        // Blank lines before the first text are skipped, because the blank-line stop needs at
        // least one collected line.
        foreach (string line in lines)
        {
            string trimmed = line.Trim();
            if (trimmed.StartsWith('#') ||
                trimmed.StartsWith("**") && trimmed.EndsWith(":**") ||
                string.IsNullOrWhiteSpace(trimmed) && paragraphLines.Count > 0)
            {
                break;
            }

            if (!string.IsNullOrWhiteSpace(trimmed))
            {
                paragraphLines.Add(trimmed);
            }
        }

        return paragraphLines.Count > 0 ? string.Join(" ", paragraphLines) : null;
    }

    private static string? NullIfEmpty(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value;

    /// <summary>
    /// For "```excel\n=PO.X(a, [b])\n```", the opening fence line is skipped and lines are taken up
    /// to the closing fence, giving "=PO.X(a, [b])". Text without a leading fence is returned
    /// trimmed.
    /// </summary>
    private static string StripCodeFence(string value)
    {
        string trimmed = value.Trim();
        if (!trimmed.StartsWith("```"))
        {
            return trimmed;
        }

        // Remove opening fence line
        string[] lines = trimmed.Split('\n');
        var contentLines = lines
            .SkipWhile(l => l.TrimStart().StartsWith("```"))
            .TakeWhile(l => !l.TrimStart().StartsWith("```"))
            .ToArray();
        return string.Join('\n', contentLines);
    }

    /// <summary>
    /// Matches one bracketed token with no comma, parenthesis or space inside. "=F(a, [b], [ c ])"
    /// yields b and c, while "[a, b]" yields nothing.
    /// </summary>
    [GeneratedRegex(@"\[\s*(?<name>[^\[\],()\s]+)\s*\]")]
    private static partial Regex OptionalParameterRegex();

    /// <summary>
    /// Without Multiline, ^ means the start of the string, so the frontmatter must come first in
    /// the content. The trailing \s* also absorbs "\r", so CRLF line ends match.
    /// </summary>
    [GeneratedRegex(@"^---\s*\n(?<yaml>.*?)\n---\s*\n", RegexOptions.Singleline)]
    private static partial Regex FrontmatterRegex();

    /// <summary>
    /// Matches only a single-# heading, since "##" has no whitespace after its first '#'. The title
    /// stops before any '#' character.
    /// </summary>
    [GeneratedRegex(@"^#\s+(?<title>[^\n#]+)\s*$", RegexOptions.Multiline)]
    private static partial Regex TitleRegex();

    /// <summary>
    /// Singleline lets content span lines, and Multiline lets ^ in the lookahead find the start of
    /// each later heading line.
    /// </summary>
    [GeneratedRegex(@"^##\s+(?<name>\w+)\s*\n(?<content>.*?)(?=^##|\z)", RegexOptions.Multiline | RegexOptions.Singleline)]
    private static partial Regex SectionRegex();

    /// <summary>
    /// YAML frontmatter structure for function documentation.
    /// </summary>
    private sealed class FunctionDocYaml
    {
        /// <summary>The exact Excel function name (e.g., "PO.PVT.Pb.ByStanding").</summary>
        public string? Function { get; set; }

        /// <summary>Category (e.g., "PO.PVT", "Function.Units").</summary>
        public string? Category { get; set; }

        /// <summary>Canonical ID for the content item (e.g., "po.fn.pvt.pb.standing").</summary>
        public string? Cid { get; set; }

        /// <summary>Content hub (e.g., "pvt", "fn").</summary>
        public string? Hub { get; set; }

        /// <summary>Optional display title (defaults to function name).</summary>
        public string? Title { get; set; }

        /// <summary>URL slug for routing.</summary>
        public string? Slug { get; set; }

        /// <summary>Searchable tags.</summary>
        public List<string>? Tags { get; set; }

        /// <summary>Flexible key-value metadata for categorization and filtering.</summary>
        public Dictionary<string, string>? Facets { get; set; }
    }
}
