using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Excel.Core.Snapshots
{
    /// <summary>Point-in-time snapshot of the captured Excel workbook: every sheet's full state plus the
    /// named ranges.</summary>
    public sealed record ExcelStateSnapshot(
        IReadOnlyList<SheetState> Sheets,
        IReadOnlyList<NamedRange> Names)
    {
        /// <summary>
        /// It has zero sheets and names, so every count is 0 and Formulas() yields nothing.
        /// </summary>
        public static readonly ExcelStateSnapshot Empty =
            new ExcelStateSnapshot(System.Array.Empty<SheetState>(), System.Array.Empty<NamedRange>());

        // Every cell / chart / table within one workbook snapshot.
        public int CellCount => Sheets.Sum(s => s.Cells.Count);
        /// <summary>
        /// This sums per sheet, so a sheet without charts adds 0.
        /// </summary>
        public int ChartCount => Sheets.Sum(s => s.Charts.Count);
        public int TableCount => Sheets.Sum(s => s.Tables.Count);

        // Every formula anywhere in the snapshot: cells, named ranges, CF rule formulas, validation
        // formulas — NAMES are counted too (a tiny fixture size set referenced by a huge formula must
        // still be seen).
        public IEnumerable<string> Formulas() => Sheets
            .SelectMany(s => s.Cells.Where(c => c.IsFormula).Select(c => c.Formula)
                .Concat(s.ConditionalFormats.SelectMany(r => new[] { r.Formula, r.Formula2 }))
                .Concat(s.Validations.SelectMany(v => new[] { v.Formula, v.Formula2 })))
            .Concat(Names.Select(n => n.RefersTo))
            .Where(f => !string.IsNullOrEmpty(f));
    }

    /// <summary>Captured state of one worksheet.</summary>
    public sealed record SheetState(
        string Name,
        IReadOnlyList<CellState> Cells,
        IReadOnlyList<ChartDefinition> Charts,
        IReadOnlyDictionary<int, double> ColumnWidths,
        IReadOnlyDictionary<int, double> RowHeights)
    {
        // Additive capture surface (CF/DV/page/table captures): defaults keep the five-arg constructor
        // shape stable, so new state never perturbs existing captures.
        public IReadOnlyList<ConditionalFormatState> ConditionalFormats { get; init; } = System.Array.Empty<ConditionalFormatState>();
        /// <summary>
        /// It defaults to empty, so Formulas() can enumerate it when a capture omits it.
        /// </summary>
        public IReadOnlyList<ValidationState> Validations { get; init; } = System.Array.Empty<ValidationState>();
        /// <summary>
        /// There is no default, unlike the lists, so this is null unless a capture sets it.
        /// </summary>
        public PageSetupState? PageSetup { get; init; }
        /// <summary>
        /// It defaults to empty, so TableCount is 0 for a sheet with no table capture.
        /// </summary>
        public IReadOnlyList<TableState> Tables { get; init; } = System.Array.Empty<TableState>();
    }
}
