using System.Text;
using System.Text.RegularExpressions;
using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// Renders a <see cref="LambdaDetail"/> as one complete lambda markdown documentation unit: a
/// non-blank <see cref="LambdaDetail.Markdown"/> is used as the prose; anything else is written
/// from the detail's fields (see <see cref="Prose"/>). The definition entries are appended as a
/// Lambdas table when the prose has no Lambdas section of its own.
/// </summary>
public static class LambdaMarkdownDocument
{
    /// <summary>
    /// The complete lambda document: frontmatter, title, description, the optional parameter
    /// table, Test Cases, workflow, notes, and a <c>## Lambdas</c> table from the detail's
    /// <see cref="LambdaDetail.Entries"/> when the prose does not provide one.
    /// </summary>
    public static string Render(LambdaDetail detail)
    {
        ArgumentNullException.ThrowIfNull(detail);
        // Line endings are normalised before the heading check and the append, so the output
        // always uses "\n". The Markdown field is used as-is, and the fields are rendered only
        // when it is blank.
        var prose = (string.IsNullOrWhiteSpace(detail.Markdown) ? Prose(detail) : detail.Markdown).ReplaceLineEndings("\n");
        // With no entries, or with a level-2 "## Lambdas" heading already in the prose, nothing is
        // appended. A "### Lambdas" heading does not match and does not suppress the table.
        if (detail.Entries.Count == 0 || LambdasHeading.IsMatch(prose)) return prose;

        // Trailing whitespace is trimmed before the one newline is added, so exactly one blank
        // line precedes the appended heading.
        var sb = new StringBuilder(prose.TrimEnd()).Append('\n');
        sb.Append("\n## Lambdas\n\n");
        sb.Append("| Name | RefersTo | Comment |\n");
        sb.Append("|------|----------|---------|\n");
        foreach (var entry in detail.Entries)
            Row(sb, entry.Name, "=" + ExcelFormulaPrefixes.Strip(entry.RefersTo).TrimStart('='), entry.Comment);
        return sb.ToString();
    }

    private static string Prose(LambdaDetail detail)
    {
        var doc = detail.Listing;
        var sb = new StringBuilder();
        Mimebex.Content.Core.Parsing.FrontmatterWriter.Write(sb, doc.Id, doc.Hub, doc.Tags,
            doc.Facets, doc.Title, doc.Slug, "lambda");
        sb.Append('\n');
        sb.Append("# ").Append(doc.Title).Append("\n\n");
        sb.Append("## Description\n\n").Append(detail.Description).Append('\n');

        if (detail.Parameters.Count > 0)
        {
            sb.Append("\n## Parameters\n\n");
            sb.Append("| Name | Unit | Description |\n");
            sb.Append("|------|------|-------------|\n");
            foreach (var row in detail.Parameters)
                Row(sb, row.Name, row.Unit, row.Description);
        }

        // Expected and Tolerance are written as the raw cells, not reformatted, so the text that
        // LambdaExpectedValues parses is kept as it was.
        if (detail.Examples.Count > 0)
        {
            sb.Append("\n## Test Cases\n\n");
            sb.Append("| Invocation | Expected | Tolerance |\n");
            sb.Append("|------------|----------|-----------|\n");
            foreach (var example in detail.Examples)
                Row(sb, example.Invocation, example.Expected, example.Tolerance);
        }

        // Workflow and Notes are left out when blank; Description is written even when empty.
        if (!string.IsNullOrWhiteSpace(detail.Workflow))
            sb.Append("\n## Workflow\n\n").Append(detail.Workflow).Append('\n');

        if (!string.IsNullOrWhiteSpace(detail.Notes))
            sb.Append("\n## Notes\n\n").Append(detail.Notes).Append('\n');

        return sb.ToString();
    }

    // Matches a `## Lambdas` heading anywhere in the document; the table is
    // appended only when it is absent.
    private static readonly Regex LambdasHeading =
        new(@"^##\s*Lambdas\b", RegexOptions.Multiline | RegexOptions.CultureInvariant);

    /// <summary>
    /// All three tables pass every cell through FrontmatterWriter.TableCell, so they share one cell
    /// encoding.
    /// </summary>
    private static void Row(StringBuilder sb, string first, string second, string third)
    {
        sb.Append("| ").Append(Mimebex.Content.Core.Parsing.FrontmatterWriter.TableCell(first));
        sb.Append(" | ").Append(Mimebex.Content.Core.Parsing.FrontmatterWriter.TableCell(second));
        sb.Append(" | ").Append(Mimebex.Content.Core.Parsing.FrontmatterWriter.TableCell(third));
        sb.Append(" |\n");
    }
}
