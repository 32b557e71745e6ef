/*
 * Builds a new snapshot in which every defined name's `RefersTo` and every non-empty cell formula
 * has been passed through `ExcelFormulaPrefixes.Strip`. Names, sheets and cells are copied with
 * `with`, leaving their other values as they were.
 */
using System.Linq;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Content.V2.Packs;

/// <summary>
/// EPPlus / storage may add <c>_xlfn.*</c> to formulas. Excel snapshot display uses canonical stripped text.
/// </summary>
public static class SnapshotEpplusPrefixes
{
    public static ExcelStateSnapshot Strip(ExcelStateSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        var names = snapshot.Names
            .Select(n => n with { RefersTo = Formula(n.RefersTo) })
            .ToList();
        return new ExcelStateSnapshot(
            snapshot.Sheets
                .Select(s => s with
                {
                    Cells = s.Cells
                        .Select(c => string.IsNullOrEmpty(c.Formula) ? c : c with { Formula = Formula(c.Formula) })
                        .ToList()
                })
                .ToList(),
            names);
    }

    internal static string Formula(string? formula) => ExcelFormulaPrefixes.Strip(formula);
}
