/*
 * Implements IWorkbookEngine as a DispatchProxy over public collections. Invoke logs each call,
 * then runs a test's handler from On if there is one. Otherwise it answers reads from Sheets,
 * Names, Spills, Charts and the cell maps, and stores SetValues into Values. Any other method gets
 * an empty array for an IReadOnlyList result, a default for a non-nullable value type, or null.
 * Create returns the same object both as the interface and as the fake, so tests can seed it and
 * inspect it.
 */
using System.Reflection;
using Mimebex.Excel.Core;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Tests.ExcelWorkbookEngine;

/// <summary>
/// An in-memory IWorkbookEngine for tests (Excel cannot run here): cells, sheets, names, spills and
/// charts held in collections; every call is logged, and one with no handler returns its type's default.
/// </summary>
public class FakeWorkbookEngine : DispatchProxy
{
    public string BookName = "Book1";
    public List<EngineSheet> Sheets = [new("Data", true, true), new("Calc", false, true)];
    /// <summary>
    /// Cells are keyed by sheet, then column before row, and sheet names here compare exactly.
    /// </summary>
    public Dictionary<(string Sheet, int Col, int Row), object?> Values = [];
    public Dictionary<(string Sheet, int Col, int Row), string> Formulas = [];
    public HashSet<(string Sheet, int Col, int Row)> Dates = [];
    public List<EngineName> Names = [];
    public List<EngineSpill> Spills = [];
    public List<EngineChart> Charts = [];
    public List<(string Method, object?[] Args)> Calls = [];
    public Dictionary<string, Func<object?[], object?>> On = [];

    public static (IWorkbookEngine Engine, FakeWorkbookEngine Fake) Create()
    {
        var engine = Create<IWorkbookEngine, FakeWorkbookEngine>();
        return (engine, (FakeWorkbookEngine)(object)engine);
    }

    /// <summary>
    /// Parses the cell once. The value is always stored; the formula and the date mark only when
    /// given.
    /// </summary>
    public void Set(string sheet, string cell, object? value, string? formula = null, bool date = false)
    {
        var a = CellAddress.Parse(cell);
        Values[(sheet, a.Column, a.Row)] = value;
        if (formula is not null) Formulas[(sheet, a.Column, a.Row)] = formula;
        if (date) Dates.Add((sheet, a.Column, a.Row));
    }

    /// <summary>
    /// Single throws unless the method was called exactly once.
    /// </summary>
    public object?[] Args(string method) => Calls.Single(c => c.Method == method).Args;

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        args ??= [];
        // Each call is logged before any handler runs, so calls a handler answers still appear in
        // Calls.
        Calls.Add((method!.Name, args));
        if (On.TryGetValue(method.Name, out var handler)) return handler(args);
        string S(int i) => (string)args[i]!;
        switch (method.Name)
        {
            case "get_Name": return BookName;
            case "GetSheets": return Sheets;
            case "GetNames": return Names;
            // Only GetName matches ignoring case, while GetCharts and the cell maps compare sheet
            // names exactly.
            case "GetName": return Names.FirstOrDefault(n => n.Name.Equals(S(0), StringComparison.OrdinalIgnoreCase));
            case "GetSpills": return Spills;
            case "GetCharts": return Charts.Where(c => c.Sheet == S(0)).ToList();
            // A cell never set reads as a null value, an empty formula and General format. Its
            // text is "" when the formatter returns null.
            case "GetValues": return Grid<object?>(S(0), S(1), k => Values.GetValueOrDefault(k));
            case "GetFormulas": return Grid(S(0), S(1), k => Formulas.GetValueOrDefault(k, ""));
            case "GetNumberFormats": return Grid(S(0), S(1), _ => "General");
            case "GetText": return Grid(S(0), S(1), k => CellValueFormatter.Format(Values.GetValueOrDefault(k)) ?? "");
            case "GetDates": return Grid(S(0), S(1), Dates.Contains);
            case "SetValues":
                var start = CellAddress.Parse(S(1));
                var values = (object?[,])args[2]!;
                // Writes the block with its top-left at the parsed start: values[r, c] goes to
                // start column + c, start row + r, under the sheet name as passed.
                for (var r = 0; r < values.GetLength(0); r++)
                    for (var c = 0; c < values.GetLength(1); c++)
                        Values[(S(0), start.Column + c, start.Row + r)] = values[r, c];
                return null;
        }
        var type = method.ReturnType;
        // An IReadOnlyList<T> result becomes an empty T[], so a bool method returns false and an
        // enum returns its zero value.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IReadOnlyList<>))
            return Array.CreateInstance(type.GetGenericArguments()[0], 0);
        return type.IsValueType && type != typeof(void) && Nullable.GetUnderlyingType(type) is null
            ? Activator.CreateInstance(type) : null;
    }

    private static T[,] Grid<T>(string sheet, string address, Func<(string, int, int), T> read)
    {
        // Dollar signs are stripped before parsing. For "B2:C3" the grid is 2 by 2, and grid[0, 1]
        // reads C2.
        var range = CellRange.Parse(address.Replace("$", "")).Normalized();
        var grid = new T[range.RowCount, range.ColumnCount];
        for (var r = 0; r < range.RowCount; r++)
            for (var c = 0; c < range.ColumnCount; c++)
                grid[r, c] = read((sheet, range.Start.Column + c, range.Start.Row + r));
        return grid;
    }
}

/// <summary>A host with the one (active) workbook; Open and GetWorkbookNames are the interface's own defaults.</summary>
public sealed class FakeEngineFactory(IWorkbookEngine engine) : IWorkbookEngineFactory
{
    public IWorkbookEngine OpenActive() => engine;
}
