/*
 * Drives the LAS import view model from a loaded file to sheets written through a recording
 * workbook engine, then checks cell values, sheet names and formatting. Load builds the view model
 * with an in-line dispatcher and the reader adapter, reads the file into a LasFileModel and
 * returns it together with the engine's record of calls and cell values. Cell turns an A1 address
 * into the recorded value for that sheet, or null where nothing was written.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Mimebex.Excel.Core;
using Mimebex.Excel.WorkbookEngine;
using Mimebex.Petro.Io.Las;
using Mimebex.PO.Module.LasImport;
using Mimebex.PO.Module.LasImport.Models;
using Mimebex.PO.Module.LasImport.ViewModels;
using Mimebex.Tests.ExcelWorkbookEngine;
using Mimebex.Tests.Modules;
using Mimebex.XllExpress.Extensibility.Messages;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;

namespace Mimebex.Tests.LasImport;

public class LasImportTests
{
    /// <summary>Runs the queued work at once, as the UI thread would.</summary>
    private static (LasImportViewModel Vm, FakeWorkbookEngine Book) Load(string lasText, string fileName)
    {
        var (engine, fake) = FakeWorkbookEngine.Create();
        var reader = new LasFileReaderAdapter();
        var vm = new LasImportViewModel(NullLogger<LasImportViewModel>.Instance, new InlineDispatcher(), new FakeEngineFactory(engine), reader);
        var path = LasFileReaderTests.Write(lasText, fileName);
        vm.File = new LasFileModel(path, reader.Read(path));
        return (vm, fake);
    }

    private static object? Cell(FakeWorkbookEngine book, string sheet, string a1)
    {
        var a = CellAddress.Parse(a1);
        return book.Values.GetValueOrDefault((sheet, a.Column, a.Row));
    }

    [Fact]
    public void Import_OneSheet_WritesHeaderThenTheCheckedCurves()
    {
        var (vm, book) = Load(LasFileReaderTests.Las20, "well[1].las");
        // Children[1] is the curve group. With RHOB unchecked the group is partly checked, so the
        // group and the root report null, and SelectedCurveCount drops to 1.
        var curves = vm.TreeRoot!.Children[1];
        curves.Children.Single(n => n.Name == "RHOB").IsChecked = false;
        Assert.Equal((null, (bool?)null, 1), (curves.IsChecked, vm.TreeRoot.IsChecked, vm.File!.SelectedCurveCount));

        vm.ImportCommand.Execute(null);

        // Two columns are imported, DEPT and GR, over the three depth rows.
        Assert.Equal("Done. Imported 2 curves × 3 samples.", vm.StatusMessage);
        Assert.Equal(new object?[] { "well_1_" }, book.Args("AddSheet")); // '[' and ']' are not allowed in a sheet name
        // Five well items at A1:D5, one blank row, then mnemonics, units and the samples from row 7.
        Assert.Equal(new object?[] { "STRT", "1670.0", "M", "START DEPTH" }, new[] { "A1", "B1", "C1", "D1" }.Select(c => Cell(book, "well_1_", c)));
        Assert.Null(Cell(book, "well_1_", "C4")); // NULL has no unit
        // The null GR sample at 1669.875 is written as an empty string, and C7 stays empty because
        // RHOB was unchecked.
        Assert.Equal(new object?[] { "DEPT", "GR", "M", "GAPI", 1670.0, 45.2, 1669.875, "", 1669.75, 47.0, null },
            new[] { "A7", "B7", "A8", "B8", "A9", "B9", "A10", "B10", "A11", "B11", "C7" }.Select(c => Cell(book, "well_1_", c)));
        var format = book.Args("SetFormat");
        // Only the mnemonic and unit rows, A7:B8, are set bold.
        Assert.Equal(("well_1_", "A7:B8", true), ((string)format[0]!, (string)format[1]!, ((EngineFormat)format[2]!).Bold));
    }

    [Fact]
    public void Import_SeparateSheets_CutsLongNamesToFitTheSuffix()
    {
        var name = new string('W', 30);
        var (vm, book) = Load(LasFileReaderTests.Las20, name + ".las");
        vm.SelectedLayout = "Header and Curves in separate sheets";

        vm.ImportCommand.Execute(null);

        // A 30-character name is cut to 27 characters, so the 4-character suffix brings the sheet
        // name to 31 characters, the most Excel allows.
        var hdr = new string('W', 27) + "_Hdr";
        var crv = new string('W', 27) + "_Crv";
        Assert.Equal(new[] { hdr, crv }, book.Calls.Where(c => c.Method == "AddSheet").Select(c => (string)c.Args[0]!));
        Assert.Equal("STRT", Cell(book, hdr, "A1"));
        // In the curve sheet, mnemonics are in row 1, units in row 2 and samples from row 3. C5 is
        // the third RHOB sample, a null written as an empty string.
        Assert.Equal(new object?[] { "DEPT", "RHOB", 2550.0, "" }, new[] { "A1", "C1", "C3", "C5" }.Select(c => Cell(book, crv, c)));
    }

    [Fact]
    public void Import_TruncatedFile_ReportsTheErrorInsteadOfDone()
    {
        // Cutting just before the last RHOB value leaves the final row one value short.
        var cut = LasFileReaderTests.Las20[..LasFileReaderTests.Las20.LastIndexOf("-999.2500", StringComparison.Ordinal)];
        var (vm, _) = Load(cut, "cut.las");

        vm.ImportCommand.Execute(null);

        Assert.StartsWith("Error:", vm.StatusMessage);
        // A failed import still clears the loading flag.
        Assert.False(vm.IsLoading);
    }

    [Fact]
    public void Module_StartsWithoutDesktop_AddsToolsButton_AndServesTheViewModel()
    {
        var (engine, _) = FakeWorkbookEngine.Create();
        var host = ModuleHost.Start(s => s
            .AddSingleton<IWorkbookEngineFactory>(new FakeEngineFactory(engine))
            .AddSingleton<IUIDispatcher>(new InlineDispatcher()), c => new LasImportModule(c));

        var tools = new RibbonGroup("ToolsPanelGroup", "Tools").AddButton(new RibbonButton("SimResultImportButton", "Simulation Results Import"));
        host.ApplyRibbon("VelneBexTab", tools);
        // The module places LasImportButton right after the simulation import button in the Tools
        // group.
        Assert.Equal(new[] { "SimResultImportButton", "LasImportButton" }, tools.Items.Select(i => i.Id));

        var vm = host.Services.GetRequiredService<LasImportViewModel>();
        Assert.False(vm.ImportCommand.CanExecute(null)); // nothing loaded yet
        host.Messenger.Send(new RibbonOnActionMessage("LasImportButton", null)); // no task pane here: logged, not thrown
    }
}
