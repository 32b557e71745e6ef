namespace Mimebex.Excel.Blueprints.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;

    using Mimebex.Content.Core.Parsing;
    using Mimebex.Excel.Core;
    using Mimebex.Excel.Core.Snapshots;

    /// <summary>
    /// The document view of a Blueprint: its exam prose and, appended, the expected-excel layer — the workbook the Blueprint settles to. The excel layer
    /// is a worksheet section for the cells and headed sections for the lambdas and names, kept apart from the prose's lists
    /// and tables.
    /// </summary>
    public static class BlueprintMarkdownDocument
    {
        /// <summary>
        /// The single worksheet shown in a Blueprint document.
        /// </summary>
        public const string DefaultSheetName = "Sheet1";

        /// <summary>
        /// Multiline lets ^ match at the start of any line, so a layer heading anywhere in the
        /// prose counts. The \b rejects longer words such as "## Namespace", while "##Names" with
        /// no space still matches.
        /// </summary>
        private static readonly Regex ExcelLayerHeading =
            new("^##\\s*(Spreadsheet|Lambdas|Names)\\b", RegexOptions.Multiline | RegexOptions.CultureInvariant);

        /// <summary>
        /// The settled Blueprint as Markdown: the prose (the full source, or one built from the model - see
        /// <see cref="Prose"/>) followed by the expected-excel layer unless the source already carries one. The settle target
        /// is a <paramref name="detail"/>/<paramref name="snapshot"/> pair, and a worksheet view renders the pair alone: a
        /// worksheet must never mix two workbook states, settled or not.
        /// </summary>
        /// <param name="detail">The full detail.</param>
        /// <param name="snapshot">The settled snapshot, or null.</param>
        public static string Render(BlueprintDetail detail, ExcelStateSnapshot? snapshot)
        {
            ArgumentNullException.ThrowIfNull(detail);

            var prose = Prose(detail);
            // A source that already carries an excel layer comes back unchanged and the snapshot
            // is ignored, so a layer is never appended twice.
            if (ExcelLayerHeading.IsMatch(prose))
            {
                return prose;
            }

            // TrimEnd drops trailing blank lines so exactly one newline ends the prose. Each layer
            // section opens with "\n## ", which leaves a single blank line before it.
            var sb = new StringBuilder(prose.TrimEnd())
                .Append('\n');
            // A null snapshot is rendered as the empty snapshot instead of throwing.
            AppendExcelLayer(sb, snapshot ?? ExcelStateSnapshot.Empty);

            return sb.ToString();
        }

        /// <summary>
        /// The exam prose alone, without the application layer: the detail's own Markdown source when it has one, or the prose
        /// rendered from the parsed model, with line endings normalized to <c>\n</c>.
        /// </summary>
        public static string Prose(BlueprintDetail detail)
        {
            ArgumentNullException.ThrowIfNull(detail);

            // Whitespace-only Markdown counts as absent, and the prose is rebuilt from the parsed
            // model.
            var source = string.IsNullOrWhiteSpace(detail.Markdown) ? RenderedProse(detail) : detail.Markdown;
            // Normalizing to \n gives the heading regex and the "\n" joins in Render a single
            // line-ending style.
            return source.ReplaceLineEndings("\n");
        }

        /// <summary>
        /// How a settled cell reads in markdown: the formula with its <c>=</c> (the engine's <c>__xludf</c> marker stripped),
        /// the value with booleans uppercased, numbers in the app's precision, anything else as text.
        /// </summary>
        public static string CellText(CellState cell)
        {
            ArgumentNullException.ThrowIfNull(cell);

            if (cell.IsFormula)
            {
                return "=" + ExcelFormulaPrefixes.Strip(cell.Formula);
            }

            // A null value renders as "", and AppendSpreadsheet then leaves that cell out of the
            // grid.
            return cell.Value switch
            {
                null => "",
                bool b => b ? "TRUE" : "FALSE",
                double or float or decimal or int or long or short or byte =>
                    FormatNumber(Convert.ToDouble(cell.Value, CultureInfo.InvariantCulture)),
                _ => Convert.ToString(cell.Value, CultureInfo.InvariantCulture) ?? "",
            };
        }

        /// <summary>
        /// A double with up to 29 fraction digits and without exponent notation, formatted in the invariant culture.
        /// </summary>
        public static string FormatNumber(double value) =>
            value.ToString("0.#############################", CultureInfo.InvariantCulture);

        /// <summary>
        /// The exam prose built from the parsed model - every section <see cref="BlueprintListing"/> exposes plus the workflow
        /// and notes - so the rendered file is the blueprint rather than a copy of them. The frontmatter block comes from the
        /// same listing <see cref="BlueprintCatalog" /> parses, so the rendered file catalogs exactly like an authored one.
        /// </summary>
        static string RenderedProse(BlueprintDetail detail)
        {
            var listing = detail.Listing;
            var sb = new StringBuilder();

            FrontmatterWriter.Write(
                sb, listing.Id, listing.Hub, listing.Tags, listing.Facets, listing.Title, listing.Slug, "worksheet");

            sb.Append('\n');

            // An empty or whitespace Heading falls back to the listing title, so the H1 is always
            // written.
            sb.Append("# ").Append(string.IsNullOrWhiteSpace(detail.Heading) ? listing.Title : detail.Heading)
                .Append("\n\n");
            // Description is always written, even when empty. Workflow and Notes appear only when
            // they have non-blank text.
            sb.Append("## Description\n\n").Append(detail.Description).Append('\n');

            if (!string.IsNullOrWhiteSpace(detail.Workflow))
            {
                sb.Append("\n## Workflow\n\n").Append(detail.Workflow).Append('\n');
            }

            if (!string.IsNullOrWhiteSpace(detail.Notes))
            {
                sb.Append("\n## Notes\n\n").Append(detail.Notes).Append('\n');
            }

            if (detail.TestCases.Count > 0)
            {
                sb.Append("\n## Test Cases\n\n")
                    .Append("| Case | Set | Expect | Tolerance |\n")
                    .Append("|------|-----|--------|-----------|\n");

                foreach (var testCase in detail.TestCases)
                {
                    sb.Append("| ")
                        .Append(FrontmatterWriter.TableCell(testCase.Case))
                        .Append(" | ")
                        .Append(FrontmatterWriter.TableCell(testCase.Set))
                        .Append(" | ")
                        .Append(FrontmatterWriter.TableCell(testCase.Expect))
                        .Append(" | ")
                        .Append(FrontmatterWriter.TableCell(testCase.Tolerance))
                        .Append(" |\n");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends the expected-excel layer to the document: the single worksheet used by the Blueprint, followed by the
        /// Blueprint's defined lambdas and names. A worksheet ships only when settled cells exist.
        /// </summary>
        static void AppendExcelLayer(StringBuilder sb, ExcelStateSnapshot snapshot)
        {
            // Only the first sheet is rendered. Any further sheets in the snapshot do not appear
            // in the document.
            if (snapshot.Sheets.Count > 0)
            {
                AppendSpreadsheet(sb, snapshot.Sheets[0]);
            }

            // The two predicates below split the names: every name that is not a range goes under
            // Lambdas and every range goes under Names, so each name appears exactly once.
            var names = BlueprintNames.Authored(snapshot.Names);

            // Lambdas before names: the definitions are the blueprint's primary output.
            AppendNames(
                sb,
                "Lambdas",
                names.Where(n => !BlueprintNames.IsRange(n)),
                BlueprintNames.Formula);

            AppendNames(
                sb,
                "Names",
                names.Where(BlueprintNames.IsRange),
                n => BlueprintNames.LocalAddress(n.RefersTo));
        }

        static void AppendSpreadsheet(StringBuilder sb, SheetState sheet)
        {
            // Non-empty cells keyed by (row, column) and rendered through CellText.
            var cells = new Dictionary<(int Row, int Column), string>();

            foreach (var state in sheet.Cells)
            {
                // Addresses that do not parse are skipped silently instead of failing the render.
                if (!CellAddress.TryParse(state.Address, out var address))
                {
                    continue;
                }

                // The text is escaped before its width is measured, so the padding fits what is
                // actually written.
                var text = FrontmatterWriter.TableCell(CellText(state));

                // Empty cells are left out, so a row whose cells are all empty gets no line in the
                // table.
                if (text.Length > 0)
                {
                    // If two cells share an address, the later one wins.
                    cells[(address.Row, address.Column)] = text;
                }
            }

            // Without a single non-empty cell, the whole section is omitted, heading included.
            if (cells.Count == 0)
            {
                return;
            }

            // Columns run from A to the rightmost used column even when earlier columns are empty,
            // while rows are only those with content. For cells B2 and D5, the headers are A to D
            // and the rows are 2 and 5.
            var lastColumn = cells.Keys.Max(k => k.Column);
            var rows = cells.Keys.Select(k => k.Row).Distinct().Order().ToList();

            // Index 0 is the row-number column; index c holds the 1-based column c.
            var headers = new string[lastColumn + 1];
            headers[0] = "";

            for (var c = 1; c <= lastColumn; c++)
            {
                headers[c] = CellAddressHelper.ColumnNumberToLetters(c);
            }

            // Widths start at the header lengths, so single-letter columns are at least 1 wide.
            var widths = headers.Select(h => h.Length).ToArray();

            foreach (var row in rows)
            {
                // The row-number column widens to its longest label, so row 100 needs 3.
                widths[0] = Math.Max(widths[0], row.ToString(CultureInfo.InvariantCulture).Length);

                for (var c = 1; c <= lastColumn; c++)
                {
                    widths[c] = Math.Max(widths[c], cells.GetValueOrDefault((row, c), "").Length);
                }
            }

            sb.Append("\n## Spreadsheet: ").Append(sheet.Name).Append("\n\n");

            AppendRow(sb, headers, widths);

            sb.Append('|');

            foreach (var width in widths)
            {
                // The run of dashes is width + 2 long to match the space AppendRow puts on each
                // side of a value.
                sb.Append('-', width + 2).Append('|');
            }

            sb.Append('\n');

            foreach (var row in rows)
            {
                // Absent cells become "", so every row has lastColumn + 1 entries, matching
                // widths.
                var values = new string[lastColumn + 1];
                values[0] = row.ToString(CultureInfo.InvariantCulture);

                for (var c = 1; c <= lastColumn; c++)
                {
                    values[c] = cells.GetValueOrDefault((row, c), "");
                }

                AppendRow(sb, values, widths);
            }
        }

        static void AppendNames(
            StringBuilder sb, string section, IEnumerable<NamedRange> names, Func<NamedRange, string> refersTo)
        {
            var rows = names.ToList();

            // An empty section writes nothing, not even its heading.
            if (rows.Count == 0)
            {
                return;
            }

            sb.Append("\n## ").Append(section).Append("\n\n");
            sb.Append("| Name | RefersTo | Comment |\n");
            sb.Append("|------|----------|---------|\n");

            foreach (var name in rows)
            {
                sb.Append("| ")
                    .Append(FrontmatterWriter.TableCell(name.Name))
                    .Append(" | ")
                    .Append(FrontmatterWriter.TableCell(refersTo(name)))
                    .Append(" | ")
                    .Append(FrontmatterWriter.TableCell(name.Comment))
                    .Append(" |\n");
            }
        }

        static void AppendRow(StringBuilder sb, IReadOnlyList<string> values, int[] widths)
        {
            sb.Append('|');

            for (var c = 0; c < widths.Length; c++)
            {
                // A null entry pads as empty. The values array must have at least widths.Length
                // entries.
                sb.Append(' ')
                    .Append((values[c] ?? "").PadRight(widths[c]))
                    .Append(" |");
            }

            sb.Append('\n');
        }
    }
}
