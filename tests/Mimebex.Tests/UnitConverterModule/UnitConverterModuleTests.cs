/*
 * Drives the unit-converter pane's view model, mostly through the module host and once directly
 * with its own messenger. The host registers a recording ICellWriter and an application provider
 * that returns a late-bound object. The tests follow a typed value to the formatted result and
 * into a cell, a selection message to a converted value and a reference formula, and the replace
 * command through the application's Selection. They also check the ribbon placement and the
 * CellValueConverter helpers, which return null when the units don't convert.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Mimebex.Excel.Core;
using Mimebex.PO.Module.UnitConverter;
using Mimebex.PO.Module.UnitConverter.Services;
using Mimebex.PO.Module.UnitConverter.ViewModels;
using Mimebex.Tests.Modules;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.Tests.UnitConverterModule;

/// <summary>
/// The pane's view (not in the part) and the WPF clipboard are not run; the view model behind them is.
/// </summary>
public class UnitConverterModuleTests
{
    /// <summary>
    /// Records inserted values in order; the formula and range members throw, so any call to them
    /// fails the test.
    /// </summary>
    private sealed class Cells : ICellWriter
    {
        public List<string> Values { get; } = [];
        public void InsertValue(string value) => Values.Add(value);
        public void InsertFormula(string formula, bool openArgumentsDialog = false) => throw new NotSupportedException();
        public void InsertRange(object[,] values) => throw new NotSupportedException();
    }

    /// <summary>
    /// Returns the object the test passed to Start, or null, as the Excel application.
    /// </summary>
    private sealed class Excel(object? app) : IExcelApplicationProvider
    {
        public object? GetApplication() => app;
    }

    // Late-bound Excel stand-ins: public, since the dynamic calls bind from the module's assembly.
    public sealed class FakeApp
    {
        /// <summary>
        /// While Editing is true, assigning Interactive throws; the replace test then expects the
        /// selection to keep its value.
        /// </summary>
        public bool Editing;
        private bool _interactive = true;
        public bool Interactive { get => _interactive; set => _interactive = Editing ? throw new InvalidOperationException() : value; }
        public FakeRange? Selection { get; set; }
        public object? ActiveSheet => null;
        public int Calculation { get; set; } = -4105;
        public int Recalcs;
        public void Calculate() => Recalcs++;
        // Throws as on a sheet the macro can't read, so the whole selection is used.
        public object ExecuteExcel4Macro(string macro) => throw new InvalidOperationException(macro);
    }

    /// <summary>
    /// Resize, the indexer and the single area all return this same range, so whichever path the
    /// view model takes, it reads and writes Value. Count is the number of elements in that array.
    /// </summary>
    public sealed class FakeRange(object[,] value)
    {
        public object Value { get; set; } = value;
        public int Count => ((Array)Value).Length;
        public FakeAreas Areas => new(this);
        public FakeRange Resize => this;
        public FakeRange this[int rows, int cols] => this;
    }

    public sealed class FakeAreas(FakeRange only)
    {
        public int Count => 1;
        public FakeRange this[int n] => only;
    }

    /// <summary>
    /// Starts the real module with these services registered and resolves the pane view model from
    /// the host's container, so the test sees the instance the module wires up.
    /// </summary>
    private static (UnitConverterPaneViewModel Vm, Cells Cells) Start(object? excelApp = null)
    {
        var cells = new Cells();
        var host = ModuleHost.Start(s => s.AddSingleton<ICellWriter>(cells).AddSingleton<IExcelApplicationProvider>(new Excel(excelApp)),
            c => new PO.Module.UnitConverter.UnitConverterModule(c));
        return (host.Services.GetRequiredService<UnitConverterPaneViewModel>(), cells);
    }

    [Fact]
    public void Job_ConvertsTypedValue_AndInsertsResultIntoCell()
    {
        var (vm, cells) = Start();
        vm.SelectedCategory = "pressure";
        vm.SelectedFromUnit = "bar";
        vm.SelectedToUnit = "psi";
        vm.Value = "10";

        // 10 bar = 1e6 Pa / 6894.757293 Pa/psi = 145.03773773 psi, shown to 10 significant digits.
        Assert.Equal("145.0377377", vm.Result);
        // The command inserts the displayed text, not the raw double.
        vm.InsertResultCommand.Execute(null);
        Assert.Equal(["145.0377377"], cells.Values);
    }

    [Fact]
    public void ModuleStart_PutsButtonFirstInToolsGroup()
    {
        var host = ModuleHost.Start(_ => { }, c => new PO.Module.UnitConverter.UnitConverterModule(c));
        // The module adds exactly one item, its button, to the given Tools group.
        var tab = host.ApplyRibbon("VelneBexTab", new Mimebex.XllExpress.Extensibility.Ribbon.Models.RibbonGroup("ToolsPanelGroup", "Tools"));
        Assert.Equal("UnitConverterPaneButton", Assert.Single(tab.Groups[0].Items).Id);
    }

    [Fact]
    public void ConversionErrors_AndFormatting()
    {
        var (vm, _) = Start();
        vm.SelectedCategory = "temperature";
        vm.SelectedFromUnit = "degC";
        vm.SelectedToUnit = "degF";
        vm.Value = "abc";
        // Unparseable text gives 'Invalid input' and an empty formula; a number whose units don't
        // convert gives 'Error'.
        Assert.Equal("Invalid input", vm.Result);
        Assert.Equal("", vm.Formula);

        vm.SelectedToUnit = "Pa"; // not a temperature
        vm.Value = "1";
        Assert.Equal("Error", vm.Result);

        // 1e9 km = 1e12 m: past 1e10, so exponent form.
        vm.SelectedCategory = "length";
        vm.SelectedFromUnit = "km";
        vm.SelectedToUnit = "m";
        vm.Value = "1e9";
        Assert.Equal("1.000000E+012", vm.Result);
    }

    [Fact]
    public void SelectionMessage_ConvertsCellValue_AndBuildsReferenceFormula()
    {
        var cells = new Cells();
        var messenger = new StrongReferenceMessenger();
        // Built outside the host so that the test's messenger drives it; that messenger's Send
        // runs handlers synchronously.
        var vm = new UnitConverterPaneViewModel(messenger: messenger, cellWriter: cells);
        vm.SelectedCategory = "temperature";
        vm.SelectedFromUnit = "degC";
        vm.SelectedToUnit = "degF";

        messenger.Send(new SelectionChanged("B7", 100d));

        Assert.Equal("212", vm.CellResult);
        string sep = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        // The formula is joined with the current culture's list separator, so the expected string
        // uses that separator rather than a comma.
        Assert.Equal($"=PO.UnitConverter(B7{sep} \"degC\"{sep} \"degF\")", vm.FormulaRef);

        messenger.Send(new SelectionChanged("B8", null));
        Assert.Equal("", vm.CellResult);
    }

    [Fact]
    public void ReplaceWithValue_ConvertsNumbersOfSelection_InExcel()
    {
        // Excel hands a multi-cell area over with lower bounds of 1.
        var values = (object[,])Array.CreateInstance(typeof(object), [1, 3], [1, 1]);
        // One number, one text and one empty cell: only the number is converted, and the others
        // are written back unchanged.
        values[1, 1] = 100d; values[1, 2] = "text"; values[1, 3] = null!;
        var app = new FakeApp { Selection = new FakeRange(values) };
        var (vm, _) = Start(app);
        vm.SelectedCategory = "temperature";
        vm.SelectedFromUnit = "degC";
        vm.SelectedToUnit = "degF";

        vm.ReplaceWithValueCommand.Execute(null);

        // The array written back is zero-based although the input started at 1, so results are
        // read from index 0.
        var written = (object[,])app.Selection.Value;
        Assert.Equal(212d, (double)written[0, 0], 9);
        Assert.Equal("text", written[0, 1]);
        Assert.Null(written[0, 2]);
        // Calculation mode restored and the sheet recalculated.
        Assert.Equal(-4105, app.Calculation);
        Assert.Equal(1, app.Recalcs);

        // In cell-edit mode nothing is replaced.
        app.Editing = true;
        app.Selection = new FakeRange(new object[,] { { 0d } });
        vm.ReplaceWithValueCommand.Execute(null);
        Assert.Equal(0d, ((object[,])app.Selection.Value)[0, 0]);
    }

    [Fact]
    public void CellValueConverter_Formulas_AndUnconvertibleUnits()
    {
        var values = new object[,] { { 1.5d, true } };
        var formulas = CellValueConverter.ConvertToFormulas(values, "bar", "psi")!;
        Assert.Equal("=PO.UnitConverter(1.5, \"bar\", \"psi\")", formulas[0, 0]);
        Assert.Equal(true, formulas[0, 1]);

        // Different quantities or an unknown unit: the area is left as it is.
        Assert.Null(CellValueConverter.ConvertToNumbers(values, "bar", "m"));
        Assert.Null(CellValueConverter.ConvertToFormulas(values, "nounit", "psi"));
    }
}
