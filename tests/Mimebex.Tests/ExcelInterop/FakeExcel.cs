/*
 * Builds proxied Excel interop objects for the engine tests. Fake answers each interface member
 * from a table of handlers keyed by method name and throws for the rest. Book wires such objects
 * into an application with one workbook and its sheets, names and ranges, all backed by plain
 * fields that tests read and change. The handlers close over those fields, so a later change to
 * Sheets, Names, Ranges, Active or AddedSheet is seen on the engine's next call.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Xl = Microsoft.Office.Interop.Excel;

namespace Mimebex.Tests.ExcelInterop;

/// <summary>One Office object: each member the engine calls is answered by name, any other throws.</summary>
public class Fake : DispatchProxy
{
    /// <summary>
    /// Keyed by method name only, so property accessors appear as get_X and set_X, and every
    /// overload of a name shares one handler. Tests may add or replace entries after creation.
    /// </summary>
    public Dictionary<string, Func<object?[], object?>> On { get; } = [];

    /// <summary>Range.Formula2, which the engine reaches late-bound on the object's own type.</summary>
    public object? Formula2 { get; set; }

    protected override object? Invoke(MethodInfo? m, object?[]? a) =>
        On.TryGetValue(m!.Name, out var f) ? f(a ?? []) : throw new NotSupportedException(m.Name);

    /// <summary>
    /// DispatchProxy needs T to be an interface. The handlers are stored in order, so a repeated
    /// name keeps the last one.
    /// </summary>
    public static T Of<T>(params (string Name, Func<object?[], object?> Do)[] members) where T : class
    {
        T made = Create<T, Fake>();
        foreach (var (name, act) in members) ((Fake)(object)made).On[name] = act;
        return made;
    }
}

/// <summary>An open workbook "Book1.xlsx" in a stand-in Excel: its sheets, names and the settings a change switches off.</summary>
public sealed class Book
{
    /// <summary>
    /// Builds a new COMException on each read, carrying the HRESULT that the tests expect the
    /// engine to report as a value Excel can't take.
    /// </summary>
    public static COMException Refusal => new("refused", unchecked((int)0x800A03EC));

    /// <summary>
    /// These start true, and the application's and AutoCorrect's setters write them, so a test can
    /// tell whether a change put them back.
    /// </summary>
    public bool Alerts = true, Expand = true, FillLists = true;
    public readonly List<Xl.Worksheet> Sheets = [];
    public readonly List<Xl.Name> Names = [];
    public readonly Dictionary<(string Sheet, string Address), Xl.Range> Ranges = [];
    public Xl.Worksheet? Active;
    public Func<Xl.Worksheet> AddedSheet;
    public readonly Xl.Workbook Workbook;
    public readonly Xl.Application App;

    public Book()
    {
        // By default the new sheet is named after the count, so with Data and Hidden present it is
        // Sheet3. The sheets' Add handler also makes the result Active.
        AddedSheet = () => Sheet("Sheet" + (Sheets.Count + 1));
        // Enumerators run over a copy, so the engine can delete a sheet or add a name while
        // walking them. get_Item takes Excel's 1-based index, so item 1 is Sheets[0].
        var sheets = Fake.Of<Xl.Sheets>(("GetEnumerator", _ => Sheets.ToList().GetEnumerator()),
            ("get_Count", _ => Sheets.Count), ("get_Item", a => Sheets[(int)a[0]! - 1]),
            ("Add", _ => Active = AddedSheet()));
        var names = Fake.Of<Xl.Names>(("GetEnumerator", _ => Names.ToList().GetEnumerator()),
            ("Item", a => Names.Find(n => n.Name.Equals((string)a[0]!, StringComparison.OrdinalIgnoreCase)) ?? throw Refusal),
            ("Add", a => Name((string)a[0]!, (string)a[1]!)));
        Workbook = Fake.Of<Xl.Workbook>(("get_Name", _ => "Book1.xlsx"), ("get_Worksheets", _ => sheets),
            ("get_Sheets", _ => sheets), ("get_ActiveSheet", _ => Active), ("get_Names", _ => names));
        var autoCorrect = Fake.Of<Xl.AutoCorrect>(("get_AutoExpandListRange", _ => Expand),
            ("set_AutoExpandListRange", a => Expand = (bool)a[0]!), ("get_AutoFillFormulasInLists", _ => FillLists),
            ("set_AutoFillFormulasInLists", a => FillLists = (bool)a[0]!));
        var workbooks = Fake.Of<Xl.Workbooks>(("GetEnumerator", _ => new[] { Workbook }.GetEnumerator()));
        App = Fake.Of<Xl.Application>(("get_ActiveWorkbook", _ => Workbook), ("get_Workbooks", _ => workbooks),
            ("get_DisplayAlerts", _ => Alerts), ("set_DisplayAlerts", a => Alerts = (bool)a[0]!),
            ("get_AutoCorrect", _ => autoCorrect));
    }

    public Xl.Worksheet Sheet(string name, bool visible = true)
    {
        // ws starts null so that the Activate and Delete handlers can refer to their own sheet; it
        // is set before any handler can run. name is captured, so set_Name renames the sheet, and
        // later get_Range lookups key on the new name.
        Xl.Worksheet ws = null!;
        ws = Fake.Of<Xl.Worksheet>(("get_Name", _ => name), ("set_Name", a => name = (string)a[0]!),
            ("get_Visible", _ => visible ? Xl.XlSheetVisibility.xlSheetVisible : Xl.XlSheetVisibility.xlSheetHidden),
            ("get_Range", a => Ranges.TryGetValue((name, (string)a[0]!), out var r) ? r : throw Refusal),
            ("Activate", _ => Active = ws), ("Delete", _ => Sheets.Remove(ws)));
        Sheets.Add(ws);
        return ws;
    }

    public Xl.Name Name(string name, string refersTo, object? parent = null)
    {
        string? comment = null;
        // Visible always reads true, and Parent falls back to the workbook, which marks a
        // workbook-level name.
        var made = Fake.Of<Xl.Name>(("get_Name", _ => name), ("get_RefersTo", _ => refersTo), ("get_Visible", _ => true),
            ("get_Comment", _ => comment), ("set_Comment", a => comment = (string)a[0]!), ("get_Parent", _ => parent ?? Workbook));
        Names.Add(made);
        return made;
    }

    /// <summary>A block whose Value2 and Formula2 come 1-based, as Excel hands them over.</summary>
    public Xl.Range Block(string sheet, string address, object?[,] values, object?[,]? formulas = null)
    {
        // Value2 builds a new 1-based array on each read. A second Block at the same address
        // replaces the first.
        var range = Fake.Of<Xl.Range>(("get_Value2", _ => OneBased(values)));
        ((Fake)(object)range).Formula2 = formulas is null ? null : OneBased(formulas);
        return Ranges[(sheet, address)] = range;
    }

    private static Array OneBased(object?[,] grid)
    {
        // Sets lower bounds of 1 in both dimensions, as in a COM SAFEARRAY, so a 2-by-2 grid spans
        // indices 1..2 by 1..2, and grid[0,1] lands at [1,2].
        var array = Array.CreateInstance(typeof(object), [grid.GetLength(0), grid.GetLength(1)], [1, 1]);
        for (int r = 0; r < grid.GetLength(0); r++)
            for (int c = 0; c < grid.GetLength(1); c++)
                array.SetValue(grid[r, c], r + 1, c + 1);
        return array;
    }
}
