using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Compatibility;
using Mimebex.Excel.Core.Snapshots;

namespace Mimebex.Excel.Blueprints.Core;

/// <summary>
/// What a blueprint's workbook contains as data — the named ranges, the functions its formulas call, and whether
/// any of those need a newer Excel than 2016 — read off its value-free <see cref="ExcelStateSnapshot"/>.
/// </summary>
/// <poco/>
public sealed record BlueprintShape
{
    /// <summary>The empty shape, for a blueprint with nothing to report.</summary>
    public static BlueprintShape Empty { get; } = new();

    /// <summary>The workbook's sheets, in order, empty if not yet extracted.</summary>
    public IReadOnlyList<string> Sheets { get; init; } = [];

    /// <summary>The first sheet's name — the one a blueprint fills — or empty if the workbook has none.</summary>
    public string TargetSheet => Sheets.Count > 0 ? Sheets[0] : "";

    /// <summary>How many sheets the workbook has.</summary>
    public int SheetCount => Sheets.Count;

    /// <summary>The first sheet's used-range height.</summary>
    public int Rows { get; init; }

    /// <summary>The first sheet's used-range width.</summary>
    public int Columns { get; init; }

    /// <summary>How many charts the first sheet carries.</summary>
    public int Charts { get; init; }

    /// <summary>The defined names the workbook carries, as published.</summary>
    public IReadOnlyList<string> Names { get; init; } = [];

    /// <summary>
    /// The functions the workbook's formulas call.
    /// </summary>
    public IReadOnlyList<string> Functions { get; init; } = [];

    /// <summary>
    /// The functions no Excel before 2016 has.
    /// </summary>
    public IReadOnlyList<string> NewerExcelFunctions { get; init; } = [];

    /// <summary>Whether any formula calls a function a 2016 workbook cannot — <c>XLOOKUP</c>, <c>FILTER</c>, <c>LET</c>, and the rest.</summary>
    public bool RequiresNewerExcel => NewerExcelFunctions.Count > 0;

    /// <summary>Whether any formula calls a function Excel never shipped — one the Polymath Add-in has to supply.</summary>
    public bool RequiresAddin => Functions.Count > 0;

    /// <summary>
    /// What the workbook needs to open it, as granular tokens the UI can join into a human phrase or show as chips —
    /// <c>po-addin</c>, <c>excel-365</c>.
    /// </summary>
    public IReadOnlyList<string> Requires =>
        RequiresAddin switch
        {
            true when RequiresNewerExcel => ["po-addin", "excel-365"],
            true => ["po-addin"],
            false when RequiresNewerExcel => ["excel-365"],
            false => []
        };

    /// <summary>
    /// The shape of a workbook, read off its snapshot.
    /// </summary>
    public static BlueprintShape Of(ExcelStateSnapshot snapshot)
    {
        // A null snapshot yields the shared empty shape instead of throwing.
        if (snapshot is null)
        {
            return Empty;
        }

        // Blank or whitespace names are dropped here, and this same list feeds both Names and the
        // add-in check below.
        var names = snapshot.Names.Select(n => n.Name).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
        
        var first = snapshot.Sheets.Count > 0 ? snapshot.Sheets[0] : null;
        // With no sheets the extent is (0, 0).
        var (rows, columns) = first is null ? (0, 0) : Extent(first.Cells);
        
        return new BlueprintShape
        {
            Sheets = snapshot.Sheets.Select(s => s.Name).ToList(),
            Rows = rows,
            Columns = columns,
            Charts = snapshot.ChartCount,
            Names = names,
            Functions = FunctionsCalled(snapshot, names),
            NewerExcelFunctions = NewerThan2016Functions.Find(snapshot.Formulas())
        };
    }

    // The extent of what the workbook wrote — where its first sheet's cells end.
    private static (int Rows, int Columns) Extent(IReadOnlyList<CellState> cells)
    {
        // The extent is the furthest row and column any cell reaches, not a cell count, so gaps
        // inside the range still count; no cells gives (0, 0).
        var rows = 0;
        var columns = 0;
        
        foreach (var cell in cells)
        {
            // Cells whose address does not parse are skipped rather than failing the whole shape.
            if (CellAddress.TryParse(cell.Address, out var address))
            {
                rows = Math.Max(rows, address.Row);
                columns = Math.Max(columns, address.Column);
            }
        }

        return (rows, columns);
    }

    // The functions the formulas call that the workbook does not define for itself as a name.
    // What is left is the Add-in's workload.
    private static IReadOnlyList<string> FunctionsCalled(ExcelStateSnapshot snapshot, IReadOnlyList<string> defined)
    {
        // Case-insensitive, so a workbook that defines "myfn" as a name excludes a call written
        // "MYFN".
        var own = new HashSet<string>(defined, StringComparer.OrdinalIgnoreCase);
        // Order follows what AddinFunctionCalls.Find returns.
        return [.. AddinFunctionCalls.Find(snapshot.Formulas()).Where(f => !own.Contains(f))];
    }
}
