/*
 * Runs SpreadsheetWorkspaceService, and once EngineSpreadsheet, over a FakeWorkbookEngine, and
 * checks the engine calls and results each operation produces. The operations covered are writes,
 * reads, structure changes, names, clearing, charts and tables. Each test starts from the fake's
 * defaults: workbook Book1 with sheets Data (active) and Calc. It seeds cells, spills, names or
 * handlers, runs one operation, then reads the logged Calls. Args requires the method to have been
 * called exactly once, and a handler in On replaces the fake's own answer.
 */
using Mimebex.Excel.Core;
using Mimebex.Excel.Operations;
using Mimebex.Excel.WorkbookEngine;
using Mimebex.Tests.ExcelWorkbookEngine;

namespace Mimebex.Tests.ExcelOperations;

public class ExcelOperationsTests
{
    private readonly IWorkbookEngine _engine;
    private readonly FakeWorkbookEngine _fake;
    private readonly SpreadsheetWorkspaceService _service;

    public ExcelOperationsTests()
    {
        (_engine, _fake) = FakeWorkbookEngine.Create();
        _service = new SpreadsheetWorkspaceService(new FakeEngineFactory(_engine));
    }

    [Fact]
    public void WriteCells_PadsRaggedRowsAndCountsOnlyValues()
    {
        // The sheet "data" is matched ignoring case, and the ragged rows become a 2-by-3 block.
        // The short row is padded with nulls, JSON numbers arrive as doubles, and CellsWritten
        // counts only the four given values.
        var result = _service.WriteCells(new() { StartCell = "data!B2", ValuesJson = """[[1,"a",2.5],[true]]""" });

        Assert.True(result.Success, result.Error);
        Assert.Equal(4, result.CellsWritten);
        Assert.Equal("Data", _fake.Args("SetValues")[0]);   // the sheet as the workbook spells it
        var written = (object?[,])_fake.Args("SetValues")[2]!;
        Assert.Equal(new object?[] { 1.0, "a", 2.5, true, null, null }, written.Cast<object?>().ToArray());
    }

    [Fact]
    public void WriteCells_RefusesOccupiedCellsNamingTheSpill()
    {
        _fake.Set("Data", "C3", 7.0);
        // The 2-by-2 write covers B2:C3, and so C3, which holds 7 inside the spill A3:C3. B3 is
        // also in the spill but holds nothing here, so it is not listed.
        _fake.Spills.Add(new EngineSpill("A3", "A3:C3", "=SEQUENCE(1,3)"));

        var result = _service.WriteCells(new() { StartCell = "Data!B2", ValuesJson = "[[1,2],[3,4]]" });

        Assert.False(result.Success);
        Assert.Equal(["C3: 7 (spilled by A3)"], result.OccupiedCells);
        Assert.Contains("spilled by the formula in Data!A3 (=SEQUENCE(1,3)), which spills to A3:C3", result.Error);
        Assert.DoesNotContain(_fake.Calls, c => c.Method == "SetValues");
    }

    [Fact]
    public void WriteCells_ReportsFormulaCellsThatCameOutAsErrors()
    {
        // Replaces the default SetValues, so nothing the write sends is stored. Instead B2 becomes
        // a #DIV/0! formula result and C2 plain text, which the service sees when it reads the
        // cells back.
        _fake.On["SetValues"] = _ => { _fake.Set("Data", "B2", CellError.Div0, "=1/0"); _fake.Set("Data", "C2", "#N/A"); return null; };

        var result = _service.WriteCells(new() { StartCell = "B2", ValuesJson = """[["=1/0","#N/A"]]""", AllowOverwrite = true });

        // C2 holds text that reads like an error, and no formula: not reported.
        Assert.False(result.Success);
        Assert.Equal(["B2: #DIV/0!"], result.Errors);
    }

    [Fact]
    public void ReadRange_DateCellsReadAsDates_ErrorsAsTheirText()
    {
        // Marking the cell in Dates makes it read back as a date rather than a number.
        _fake.Set("Data", "A1", 45292.0, date: true);   // serial 45292 = 2024-01-01
        _fake.Set("Data", "B1", CellError.NA, "=NA()");

        // C1 holds nothing and is absent, so Cells has only two entries.
        var cells = new EngineSpreadsheet(new FakeEngineFactory(_engine)).ReadRange("Data", "A1:C1").Cells;

        Assert.Equal(["A1=2024-01-01", "B1=#N/A"], cells.Select(c => $"{c.Address}={c.Value}"));
        Assert.Equal("=NA()", cells[1].Formula);
    }

    [Fact]
    public void ReadRange_UnknownSheetOrWorkbook_ListsWhatIsThere()
    {
        Assert.Contains("Sheet 'Nope' not found. Its sheets: Data, Calc.", _service.ReadRange(new() { Range = "Nope!A1" }).Error);
        // The workbook list comes from the factory's default GetWorkbookNames, which yields the
        // fake's BookName.
        Assert.StartsWith("Workbook 'Other' not found. Open workbooks: Book1.",
            _service.ReadRange(new() { Range = "A1", Workbook = "Other" }).Error);
    }

    [Fact]
    public void ModifyStructure_RowsAndColumnsBecomeWholeRowAndColumnBlocks()
    {
        // Inserting 2 rows at position 3 reaches the engine as A4:XFD5, rows 4 and 5 across every
        // column. Deleting 2 columns at 3 on Data, the sheet used when none is named, becomes
        // C1:D1048576. Hiding row 1 becomes start 0, count 1.
        _service.ModifyStructure(new() { Action = StructureAction.InsertRows, SheetName = "Calc", Position = 3, Count = 2 });
        _service.ModifyStructure(new() { Action = StructureAction.DeleteColumns, Position = 3, Count = 2 });
        _service.ModifyStructure(new() { Action = StructureAction.HideRows, Position = 1 });

        Assert.Equal(new object?[] { "Calc", "A4:XFD5", EngineInsertShift.Down }, _fake.Args("InsertCells"));
        Assert.Equal(new object?[] { "Data", "C1:D1048576", EngineDeleteShift.Left }, _fake.Args("DeleteCells"));
        Assert.Equal(new object?[] { "Data", 0, 1, true }, _fake.Args("SetRowsHidden"));   // engine rows are 0-based
    }

    [Fact]
    public void ModifyStructure_MissingPosition_IsAnError()
    {
        var result = _service.ModifyStructure(new() { Action = StructureAction.InsertColumns });
        Assert.Equal("position is required for insert_columns", result.Error);
        Assert.DoesNotContain(_fake.Calls, c => c.Method == "InsertCells");
    }

    [Fact]
    public void ManageNames_AddEditsAnExistingNameInPlace()
    {
        // The stored name is Rate and the request says rate. The change goes through SetName with
        // "=" added to the reference, and no AddName call is made.
        _fake.Names.Add(new EngineName("Rate", null, "=Data!A1", "kept", true));

        _service.ManageNames(new() { Action = NameAction.Update, Name = "rate", RefersTo = "Data!B1" });

        Assert.Equal(new object?[] { "rate", null, "=Data!B1", null, null }, _fake.Args("SetName"));
        Assert.DoesNotContain(_fake.Calls, c => c.Method == "AddName");
    }

    [Fact]
    public void ManageNames_DeletingALambdaDropsOnlyItsOwnParameterNames()
    {
        // Area uses the parameters w and h, while Half uses only h. Deleting Area may drop _xlpm.w
        // but must keep _xlpm.h.
        _fake.Names.AddRange([
            new("Area", null, "=_xlfn.LAMBDA(_xlpm.w,_xlpm.h,_xlpm.w*_xlpm.h)", null, true),
            new("Half", null, "=_xlfn.LAMBDA(_xlpm.h,_xlpm.h/2)", null, true),
            new("_xlpm.w", null, "", null, false), new("_xlpm.h", null, "", null, false)]);

        var result = _service.ManageNames(new() { Action = NameAction.Delete, Name = "Area" });

        Assert.Equal("Deleted name 'Area' and 1 LAMBDA parameter name(s)", result.Message);
        // The parameter name is deleted before the lambda itself.
        Assert.Equal(["_xlpm.w", "Area"], _fake.Calls.Where(c => c.Method == "DeleteName").Select(c => (string)c.Args[0]!));
    }

    [Fact]
    public void ManageNames_DeletingAMissingName_IsAnError()
    {
        // With no names seeded, GetName returns null for Nope.
        var result = _service.ManageNames(new() { Action = NameAction.Delete, Name = "Nope" });
        Assert.StartsWith("Failed to Delete name: Name 'Nope' not found.", result.Error);
    }

    [Fact]
    public void ClearRange_HoldingOnlyAnOutsideSpill_ClearsNothing()
    {
        _fake.Set("Data", "B1", 2.0);
        // B1:B3 lies inside A1:C3, spilled from A1, whose formula cell is outside the range being
        // cleared.
        _fake.Spills.Add(new EngineSpill("A1", "A1:C3", "=SEQUENCE(3,3)"));

        var result = _service.ClearRange(new() { Range = "B1:B3" });

        Assert.StartsWith("Cleared nothing: B1:B3 holds only values spilled by the formula in Data!A1", result.Error);
    }

    [Fact]
    public void ModifyObject_ChartFromHeadedSeries_BindsValuesBelowTheHeaders()
    {
        _fake.Set("Data", "B1", "Oil");
        _fake.Set("Data", "C1", "Gas");
        var seed = new EngineChartSeries("s", null, EngineAxisGroup.Primary, "Data!B2:B4", null, null);
        // AddChart returns a chart already holding one series, and the service then adds, names
        // and sets each requested series on it.
        _fake.On["AddChart"] = _ => new EngineChart("Chart 1", "Data", EngineChartType.LineMarkers, "E2:L16", "", null, [seed]);

        var result = _service.ModifyObject(new()
        {
            Operation = ObjectOperation.Create, ChartType = SpreadsheetChartType.LineMarkers,
            Series = ["Data!B1:B4", "Data!C1:C4"], Categories = "Data!A1:A4", Anchor = "F1"
        });

        Assert.True(result.Success, result.Error);
        // Each series range has a text header in row 1, so values and categories start in row 2.
        // The anchor F1 becomes F1:M15, 8 columns by 15 rows.
        Assert.Equal(new object?[] { "Data", EngineChartType.LineMarkers, "Data!B2:B4", EngineSeriesBy.Rows, "F1:M15" }, _fake.Args("AddChart"));
        Assert.Equal(["Oil", "Gas"], _fake.Calls.Where(c => c.Method == "AddChartSeries").Select(c => (string)c.Args[3]!));
        // The second SetChartSeries call belongs to Gas: values C2:C4 with categories A2:A4.
        var second = (EngineSeriesChange)_fake.Calls.Where(c => c.Method == "SetChartSeries").ElementAt(1).Args[3]!;
        Assert.Equal(("Data!C2:C4", "Data!A2:A4"), (second.Values, second.Categories));
        // Two series: the legend shows, at the bottom.
        Assert.Equal(new object?[] { "Data", "Chart 1", true, EngineLegendPosition.Bottom }, _fake.Args("SetChartLegend"));
    }

    [Fact]
    public void ModifyObject_ChartErrors()
    {
        // The fake holds no charts, so the list of charts on Data reads (none).
        Assert.StartsWith("Failed to Delete Chart: Chart 'Chart 9' not found on sheet 'Data'. Its charts: (none).",
            _service.ModifyObject(new() { Operation = ObjectOperation.Delete, Id = "Chart 9" }).Error);
        // The source A1:B4 names no sheet and falls on Data, while the anchor names Calc.
        Assert.Contains("its anchor 'Calc!F1' is on sheet 'Calc'", _service.ModifyObject(new()
            { Operation = ObjectOperation.Create, ChartType = SpreadsheetChartType.Line, SourceRange = "A1:B4", Anchor = "Calc!F1" }).Error);
    }

    [Theory]
    [InlineData("medium2", "TableStyleMedium2")]
    [InlineData("TableStyleDark11", "TableStyleDark11")]
    public void ModifyObject_TableStyleTakesAnyBuiltInSpelling(string given, string style)
    {
        // GetTables reports a table Sales on whatever sheet is asked for, already carrying the
        // expected style.
        _fake.On["GetTables"] = a => new List<EngineTable> { new("Sales", (string)a[0]!, "$A$1:$C$5", true, false, style, ["A"]) };

        // A short name like medium2 is completed to TableStyleMedium2, and a full built-in name
        // passes through unchanged. SetTable's sixth argument carries the result.
        var result = _service.ModifyObject(new() { Operation = ObjectOperation.Update, ObjectType = SpreadsheetObjectType.Table, Id = "Sales", Style = given });

        Assert.True(result.Success, result.Error);
        Assert.Equal(style, _fake.Args("SetTable")[5]);
    }

    [Fact]
    public void ModifyObject_TableStyleOutOfRange_IsRefused()
    {
        // No GetTables handler is set here, yet the error reported is the unknown style.
        var result = _service.ModifyObject(new() { Operation = ObjectOperation.Update, ObjectType = SpreadsheetObjectType.Table, Id = "Sales", Style = "Light22" });
        Assert.StartsWith("Unknown table style 'Light22'.", result.Error);
    }
}
