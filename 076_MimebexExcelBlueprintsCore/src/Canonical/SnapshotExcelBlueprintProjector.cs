using System.Globalization;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Lambdas.Core.Canonical;

namespace Mimebex.Excel.Blueprints.Core.Canonical;

/// <summary>
/// Projects a read-back <see cref="ExcelStateSnapshot"/> onto the <b>canonical</b>
/// <see cref="ExcelBlueprintSheet"/>. The canonical cells carry only an element-local
/// <c>Row</c>/<c>Column</c> and a plain <c>Value</c>, so an absolute address is mapped to
/// zero-based element-local indices, and formulas are normalised to the canonical leading-<c>=</c> string
/// form (<see cref="CellState.Formula"/> holds the formula <em>without</em> it).
/// </summary>
public static class SnapshotExcelBlueprintProjector
{
    /// <summary>
    /// A null snapshot gives an empty sheet instead of throwing; a non-null snapshot must have
    /// non-null Names and Sheets.
    /// </summary>
    public static ExcelBlueprintSheet ToSheet(ExcelStateSnapshot snapshot)
    {
        if (snapshot == null)
            return new ExcelBlueprintSheet();

        var (lambdas, namedRanges) = ProjectNames(snapshot.Names);
        return new ExcelBlueprintSheet
        {
            Cells = ProjectCells(snapshot.Sheets),
            Lambdas = lambdas,
            NamedRanges = namedRanges
        };
    }

    /// <summary>
    /// Walk every cell of every sheet, keep the non-empty ones, and translate each absolute <b>1-based</b>
    /// <see cref="CellState.Address"/> into a zero-based <see cref="ExcelBlueprintCell.Row"/>/
    /// <see cref="ExcelBlueprintCell.Column"/> over the whole element. A cell with no value and no
    /// formula carries nothing and is skipped, as is a cell whose address does not parse.
    /// </summary>
    private static IReadOnlyList<ExcelBlueprintCell> ProjectCells(IReadOnlyList<SheetState> sheets)
    {
        var cells = new List<ExcelBlueprintCell>();

        foreach (var sheet in sheets)
        {
            foreach (var cell in sheet.Cells)
            {
                // Absolute address → zero-based, element-wide coordinates.
                if (!CellAddress.TryParse(cell.Address, out var address))
                    continue;

                // This uses IsNullOrEmpty, not whitespace, so a whitespace-only text value is kept
                // as a cell.
                var value = CellValue(cell);
                if (string.IsNullOrEmpty(value))
                    continue;

                // All sheets share one coordinate space, so B3 becomes Row 2, Column 1 on any
                // sheet. Two sheets with values at the same address produce two cells with equal
                // coordinates.
                cells.Add(new ExcelBlueprintCell
                {
                    SheetName = null,
                    Row = address.Row - 1,
                    Column = address.Column - 1,
                    Value = value,
                    Format = null
                });
            }
        }

        return cells;
    }

    /// <summary>
    /// The canonical string for a cell: a leading-<c>=</c> formula when present (normalising it,
    /// since <see cref="CellState.Formula"/> holds the formula without the leading <c>=</c>), otherwise
    /// the literal value rendered in invariant form.
    /// </summary>
    private static string CellValue(CellState cell)
    {
        // A formula takes precedence over the cached value; a whitespace-only formula counts as
        // absent.
        if (!string.IsNullOrWhiteSpace(cell.Formula))
            return "=" + ExcelFormulaPrefixes.Strip(cell.Formula);

        // Formatted decimal, never "E-07".
        return cell.Value switch
        {
            null => null,
            double or float or decimal or int or long or short or byte =>
                ExcelBlueprintMarkdown.FormatNumber(Convert.ToDouble(cell.Value, CultureInfo.InvariantCulture)),
            var v => Convert.ToString(v, CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// Partition the named ranges into canonical <see cref="ExcelLambda"/>s (names flagged as
    /// <see cref="NamedRange.IsLambda"/>) and plain named ranges:
    /// <para>
    /// • blank names and internal <c>_xlpm.</c>/<c>_xlfn.</c> names are dropped;
    /// • lambda formulas get exactly one leading <c>=</c>;
    /// • range references are rendered without a leading <c>=</c> or sheet qualifier;
    /// • a non-blank comment rides along as <see cref="ExcelLambda.Description"/> /
    ///   <see cref="BlueprintNamedRange.Description"/>.
    /// </para>
    /// </summary>
    private static (IReadOnlyList<ExcelLambda> Lambdas, IReadOnlyList<BlueprintNamedRange> NamedRanges)
        ProjectNames(IReadOnlyList<NamedRange> names)
    {
        var lambdas = new List<ExcelLambda>();
        var namedRanges = new List<BlueprintNamedRange>();

        foreach (var name in names)
        {
            // The scaffold check ignores case, so "_XLFN.X" is dropped too.
            if (string.IsNullOrWhiteSpace(name.Name) || IsEpplusScaffold(name.Name))
                continue;

            // A blank comment carries no description.
            var description = string.IsNullOrWhiteSpace(name.Comment) ? null : name.Comment;

            // Only lambda formulas keep a leading `=`; range references are stored without one.
            if (name.IsLambda)
            {
                // Strip any prefix, then put back a single leading `=`.
                lambdas.Add(new ExcelLambda
                {
                    Name = name.Name,
                    Formula = PrefixEquals(ExcelFormulaPrefixes.Strip(name.RefersTo)),
                    Description = description
                });
            }
            else
            {
                namedRanges.Add(new BlueprintNamedRange
                {
                    Name = name.Name,
                    // Drop any `'[wb]Sheet'!` sheet qualifier.
                    RefersTo = LocalCellAddress(name.RefersTo),
                    Description = description
                });
            }
        }

        return (lambdas, namedRanges);
    }

    /// <summary>
    /// Names under the internal <c>_xlpm.</c> and <c>_xlfn.</c> prefixes are scaffolding, not user names.
    /// </summary>
    private static bool IsEpplusScaffold(string name)
        => name.StartsWith("_xlpm.", StringComparison.OrdinalIgnoreCase)
            || name.StartsWith("_xlfn.", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Ensure a single leading <c>=</c>; a null or empty formula is returned as is.
    /// </summary>
    private static string PrefixEquals(string formula)
        => string.IsNullOrEmpty(formula) || formula.StartsWith('=') ? formula : $"={formula}";

    /// <summary>
    /// Reduce a <see cref="NamedRange.RefersTo"/> to a local reference: leading <c>=</c> signs are trimmed
    /// and everything up to the last <c>!</c> (the sheet qualifier) is dropped.
    /// </summary>
    private static string LocalCellAddress(string refersTo)
    {
        // All leading `=` are trimmed. "='Sheet 1'!$A$1:$B$2" becomes "$A$1:$B$2", and null
        // becomes "".
        var expr = (refersTo ?? string.Empty).TrimStart('=');
        var bang = expr.LastIndexOf('!');
        // Splitting at the last `!` also handles sheet names containing `!`; a reference with no
        // `!` comes back unchanged.
        return bang < 0 ? expr : expr[(bang + 1)..];
    }
}
