/*
 * Drives ComWorkbookEngine over the proxied application that Book builds and checks two sides. One
 * is what reaches the Office objects: array formulas, names and added sheets. The other is what
 * comes back: cell values, formulas, sheet lists, lookup errors and the module's service wiring.
 * Each test starts from a fresh Book, whose constructor leaves Data active and Hidden hidden. The
 * test adds ranges, names or handlers to it, builds an engine with Engine(), and then asserts on
 * Book's lists and flags.
 */
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Excel.Core;
using Mimebex.Excel.Interop;
using Mimebex.Excel.Interop.Services;
using Mimebex.Excel.WorkbookEngine;
using Mimebex.XllExpress.Extensibility.Hosting;
using Mimebex.XllExpress.Extensibility.Services;
using Mimebex.XllExpress.Module.ExcelInterop;
using Xl = Microsoft.Office.Interop.Excel;

namespace Mimebex.Tests.ExcelInterop;

/// <summary>The COM workbook engine driven against a stand-in Xl.</summary>
public class ComWorkbookEngineTests
{
    private readonly Book _book = new();

    public ComWorkbookEngineTests()
    {
        _book.Active = _book.Sheet("Data");
        _book.Sheet("Hidden", visible: false);
    }

    /// <summary>
    /// Builds a new engine on each call over the same book, so whatever a test adds to _book before
    /// calling it is seen.
    /// </summary>
    private ComWorkbookEngine Engine() => new(new DelegateExcelApplicationAccessor(_book.App));

    [Fact]
    public void An_array_formula_up_to_255_characters_with_its_sign_goes_over_the_block_and_a_longer_one_into_its_corner()
    {
        string? array = null;
        var corner = Fake.Of<Xl.Range>();
        var block = Fake.Of<Xl.Range>(("set_FormulaArray", a => array = (string)a[0]!), ("get_Item", _ => corner));
        ((Fake)(object)block).On["get_Cells"] = _ => block;
        // Ranges holds only the key "A1:B2", and get_Range refuses any other address. The second
        // call's "$A$1:$B$2" therefore has to reach the sheet as A1:B2.
        _book.Ranges[("Data", "A1:B2")] = block;
        var engine = Engine();
        // 254 characters, 255 with the "=".
        string fits = "SEQUENCE(2)" + new string(' ', 243);

        engine.SetArrayFormula("Data", "A1:B2", fits);
        // One more space makes 256 characters with the sign, so this formula goes into the corner
        // cell's Formula2 as a 1-by-1 array.
        engine.SetArrayFormula("Data", "$A$1:$B$2", fits + " ");

        Assert.Equal("=" + fits, array);
        Assert.Equal(new object[,] { { "=" + fits + " " } }, ((Fake)(object)corner).Formula2);
    }

    [Fact]
    public void Cells_read_back_zero_based_with_error_codes_as_errors_and_constants_as_their_values()
    {
        // 0x800A07D7 is 0x800A0000 + 2007, Excel's #DIV/0!.
        _book.Block("Data", "A1:B2", new object?[,] { { 2.5, "x" }, { unchecked((int)0x800A07D7), null } },
            new object?[,] { { "2,5", "x" }, { "=1/0", "" } });

        // The grids are stored 1-based, and the engine has to hand them back zero-based, turning
        // the int error code into CellError.Div0.
        var engine = Engine();

        // The sheet is found whatever the case of its name.
        Assert.Equal(new object?[,] { { 2.5, "x" }, { CellError.Div0, null } }, engine.GetValues("data", "A1:B2"));
        // The constant typed as "2,5" comes back as "2.5", the cell's value 2.5, rather than its
        // formula text.
        Assert.Equal(new[,] { { "2.5", "x" }, { "=1/0", "" } }, engine.GetFormulas("Data", "A1:B2"));
    }

    [Fact]
    public void Names_list_the_workbook_first_then_each_sheet_leaving_out_Excel_own_and_refuse_a_second_add()
    {
        // Rate and Alpha belong to the workbook, and Local to the Data sheet, its parent, with an
        // _xlfn. prefix. _xlnm._FilterDatabase is one of Excel's own names and is left out of the
        // listing.
        _book.Name("Rate", "=0.05");
        _book.Name("Data!Local", "=_xlfn.CONCAT(Data!$A$1)", parent: _book.Sheets[0]);
        _book.Name("_xlnm._FilterDatabase", "=Data!$A$1:$B$9");
        _book.Name("Alpha", "=1");
        var engine = Engine();

        engine.AddName("Growth", "=Data!$B$2", null, "yearly");

        // Workbook names come sorted by name, whatever order they were added in, with a null
        // sheet. The sheet's name follows under its short name, with the _xlfn. prefix dropped
        // from its formula.
        Assert.Equal(
            ["Alpha@", "Growth@", "Rate@", "Local@Data =CONCAT(Data!$A$1)"],
            engine.GetNames().Select(n => $"{n.Name}@{n.Sheet}" + (n.Sheet is null ? "" : " " + n.Formula)));
        Assert.Equal("yearly", engine.GetName("growth", null)!.Comment);
        // Book's Names.Add would append a duplicate without complaint, so this refusal, matched
        // against Rate ignoring case, comes from the engine itself.
        var twice = Assert.Throws<InvalidOperationException>(() => engine.AddName("rate", "=1", null, null));
        Assert.Contains("There is already a name 'rate' in 'Book1.xlsx'", twice.Message);
    }

    [Fact]
    public void Sheets_mark_the_active_and_hidden_ones_and_a_refused_name_leaves_no_sheet_behind()
    {
        // The next added sheet refuses its new name, so AddSheet must undo the add. The asserts
        // below find the sheet deleted, Data active again, and DisplayAlerts and both AutoCorrect
        // list settings back to true.
        _book.AddedSheet = () =>
        {
            var added = _book.Sheet("Sheet3");
            ((Fake)(object)added).On["set_Name"] = _ => throw Book.Refusal;
            return added;
        };
        var engine = Engine();

        Assert.Equal([new("Data", true, true), new("Hidden", false, false)], engine.GetSheets());
        var refused = Assert.Throws<InvalidOperationException>(() => engine.AddSheet("Q1/Q2"));

        Assert.StartsWith("Excel refused adding sheet 'Q1/Q2': a value it can't take", refused.Message);
        Assert.Equal(["Data", "Hidden"], _book.Sheets.Select(s => s.Name));
        // Book's Delete does not move Active, so Data being active again means the engine
        // activated it.
        Assert.Equal("Data", _book.Active!.Name);
        Assert.True(_book.Alerts && _book.Expand && _book.FillLists);
    }

    [Fact]
    public void Missing_targets_and_bad_addresses_are_told_apart()
    {
        var engine = Engine();

        var sheet = Assert.Throws<EngineTargetNotFoundException>(() => engine.GetValues("Summary", "A1"));
        Assert.Equal("There is no sheet 'Summary' in 'Book1.xlsx'. Sheets: Data, Hidden.", sheet.Message);
        // A malformed address raises ArgumentException, not the not-found exception used for a
        // missing sheet or workbook.
        Assert.Throws<ArgumentException>(() => engine.GetValues("Data", "B2:"));
        // The Workbooks collection yields only Book1.xlsx, so any other workbook name is not
        // found.
        Assert.Throws<EngineTargetNotFoundException>(() => new ComWorkbookEngine(new DelegateExcelApplicationAccessor(_book.App), "Other.xlsx"));
        var none = Assert.Throws<InvalidOperationException>(() => new ComWorkbookEngine(new DelegateExcelApplicationAccessor((Xl.Application?)null)));
        Assert.Equal("Excel is not available.", none.Message);
    }

    [Fact]
    public void The_interop_module_hands_out_engines_over_the_running_Excel()
    {
        var services = new ServiceCollection();
        // The IAddinContext proxy answers no member, so any call the module made on it would throw
        // NotSupportedException.
        new ExcelInteropModule(Fake.Of<IAddinContext>()).ConfigureServices(services);
        services.AddSingleton(Fake.Of<IExcelApplicationProvider>(("GetApplication", _ => _book.App)));

        using var provider = services.AddLogging().BuildServiceProvider();

        Assert.Equal("Book1.xlsx", provider.GetRequiredService<IWorkbookEngineFactory>().OpenActive().Name);
        Assert.IsType<ExcelLambdaInstaller>(provider.GetRequiredService<ILambdaInstaller>());
    }
}
