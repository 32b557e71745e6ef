/*
 * View model for a unit converter task pane. Choosing a category fills the From and To unit lists
 * from UnitProvider.UiDictionary. Any change to the units, the typed value or the target cell
 * recomputes a converted result, plus formula text for both the typed value and the target cell.
 * When a messenger is supplied, SelectionChanged messages set the target cell and its value, so a
 * second result follows the selected cell. Commands copy outputs through the clipboard service,
 * insert the typed result through the cell writer, or rewrite the selection through the Excel
 * operations service.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core;
using Mimebex.Logging.Framework;
using Mimebex.PO.Module.UnitConverter.Services;
using Mimebex.UnitsOfMeasure;
using Mimebex.UnitsOfMeasure.Services;
using Mimebex.XllExpress.TaskPane;

namespace Mimebex.PO.Module.UnitConverter.ViewModels;

public partial class UnitConverterPaneViewModel : ToolViewModelBase
{
    private readonly IClipboardService? _clipboardService;
    private readonly ICellWriter? _cellWriter;
    private readonly IUnitConverterExcelOps? _excelOps;
    private readonly ILogger<UnitConverterPaneViewModel>? _logger;

    /// <summary>
    /// Despite the null! initializer, this stays null unless the constructor receives both a unit
    /// provider and a clipboard service.
    /// </summary>
    public AllUnitsViewModel AllUnits { get; private set; } = null!;

    public UnitConverterPaneViewModel(
        IUnitProvider? unitProvider = null,
        IClipboardService? clipboardService = null,
        IMessenger? messenger = null,
        ICellWriter? cellWriter = null,
        IUnitConverterExcelOps? excelOps = null,
        ILogger<UnitConverterPaneViewModel>? logger = null)
        : base("unitConverter", "Unit Converter")
    {
        _clipboardService = clipboardService;
        _cellWriter = cellWriter;
        _excelOps = excelOps;
        _logger = logger;

        if (unitProvider != null && clipboardService != null)
        {
            AllUnits = new AllUnitsViewModel(unitProvider, clipboardService, messenger, cellWriter, null);
        }

        // Categories must be filled before SelectedCategory is assigned, because that assignment
        // runs UpdateUnitsForCategory through the generated change hook.
        foreach (string category in UnitProvider.UiDictionary.Keys)
        {
            Categories.Add(category);
        }

        if (Categories.Count > 0)
            SelectedCategory = Categories[0];

        if (messenger != null)
        {
            // Every selection message replaces both TargetCell and CellValue, then recomputes the
            // conversion.
            messenger.Register<SelectionChanged>(this, (_, msg) =>
            {
                TargetCell = msg.Address;
                // Cell values are turned into invariant-culture text because UpdateConversion
                // parses CellValue with InvariantCulture. Non-double values are first parsed with
                // the current culture, so "1,5" in a comma-decimal culture becomes "1.5".
                if (msg.Value is double n)
                    CellValue = n.ToString(CultureInfo.InvariantCulture);
                else if (msg.Value != null && double.TryParse(msg.Value.ToString(), out double parsed))
                    CellValue = parsed.ToString(CultureInfo.InvariantCulture);
                else
                    CellValue = msg.Value?.ToString() ?? "";
                // This call is needed because CellValue has no change hook, and the TargetCell
                // hook may fire before CellValue holds the new value, or not at all when the
                // address is unchanged.
                UpdateConversion();
            });
        }
    }

    #region Converter Properties

    public ObservableCollection<string> Categories { get; } = [];
    [ObservableProperty] private string _selectedCategory = "";
    public ObservableCollection<string> FromUnits { get; } = [];
    public ObservableCollection<string> ToUnits { get; } = [];

    [ObservableProperty] private string _selectedFromUnit = "";
    [ObservableProperty] private string _selectedToUnit = "";
    [ObservableProperty] private string _value = "1";
    [ObservableProperty] private string _result = "";

    [ObservableProperty] private string _formula = "";
    [ObservableProperty] private string _formulaRef = "";
    [ObservableProperty] private string _cellResult = "";
    [ObservableProperty] private string _targetCell = "A1";
    [ObservableProperty] private string _cellValue = "";

    #endregion

    #region Converter Logic

    /// <summary>
    /// A category change reaches UpdateConversion only indirectly, when UpdateUnitsForCategory
    /// assigns different selected units.
    /// </summary>
    partial void OnSelectedCategoryChanged(string value) => UpdateUnitsForCategory();
    partial void OnSelectedFromUnitChanged(string value) => UpdateConversion();
    partial void OnSelectedToUnitChanged(string value) => UpdateConversion();
    partial void OnValueChanged(string value) => UpdateConversion();
    partial void OnTargetCellChanged(string value) => UpdateConversion();

    private void UpdateUnitsForCategory()
    {
        FromUnits.Clear();
        ToUnits.Clear();

        // An empty category is reset to the first category, which re-enters this method through
        // the change hook. The return skips the lookup for the empty name.
        if (string.IsNullOrEmpty(SelectedCategory))
        {
            if (Categories.Count > 0)
                SelectedCategory = Categories[0];
            return;
        }

        if (UnitProvider.UiDictionary.TryGetValue(SelectedCategory, out var units))
        {
            foreach (string unit in units)
            {
                FromUnits.Add(unit);
                ToUnits.Add(unit);
            }
        }

        // The To unit defaults to the second unit so the two sides differ. For units [m, km, cm]
        // this gives m to km. A single-unit category converts the unit to itself.
        if (FromUnits.Count > 0)
            SelectedFromUnit = FromUnits[0];
        if (ToUnits.Count > 1)
            SelectedToUnit = ToUnits[1];
        else if (ToUnits.Count > 0)
            SelectedToUnit = ToUnits[0];
    }

    private void UpdateConversion()
    {
        // Without both units, every output is blanked and nothing else is computed.
        if (string.IsNullOrEmpty(SelectedFromUnit) || string.IsNullOrEmpty(SelectedToUnit))
        {
            Result = "";
            CellResult = "";
            Formula = "";
            FormulaRef = "";
            return;
        }

        // The formula text separates its arguments with the current culture's list separator, such
        // as "," or ";".
        string sep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        // An empty target cell falls back to A1 in the reference formula.
        string cellRef = !string.IsNullOrEmpty(TargetCell) ? TargetCell : "A1";

        // Typed value conversion
        if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double numValue))
        {
            try
            {
                // A failed conversion is logged and shown as "Error", with an empty Formula so no
                // copyable formula is offered.
                Result = FormatValue(Mimebex.UnitsOfMeasure.UnitConverter.Conversion(numValue, SelectedFromUnit, SelectedToUnit));
                Formula = $"=PO.UnitConverter({Value}{sep} \"{SelectedFromUnit}\"{sep} \"{SelectedToUnit}\")";
            }
            catch (Exception ex)
            {
                _logger?.UnitConversionFailed("value", SelectedFromUnit, SelectedToUnit, ex);
                Result = "Error";
                Formula = "";
            }
        }
        else
        {
            // Unparseable typed text still lets the cell-reference formula and the cell result
            // below be computed.
            Result = "Invalid input";
            Formula = "";
        }

        // Cell-reference formula
        FormulaRef = $"=PO.UnitConverter({cellRef}{sep} \"{SelectedFromUnit}\"{sep} \"{SelectedToUnit}\")";

        // Selected cell conversion
        if (double.TryParse(CellValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double cellNum))
        {
            // Cell conversion failures are logged under the "cell" label, separately from the
            // typed value.
            try
            {
                CellResult = FormatValue(Mimebex.UnitsOfMeasure.UnitConverter.Conversion(cellNum, SelectedFromUnit, SelectedToUnit));
            }
            catch (Exception ex)
            {
                _logger?.UnitConversionFailed("cell", SelectedFromUnit, SelectedToUnit, ex);
                CellResult = "Error";
            }
        }
        else
        {
            // An empty cell shows a blank result rather than "Invalid input".
            CellResult = string.IsNullOrEmpty(CellValue) ? "" : "Invalid input";
        }
    }

    private static string FormatValue(double value)
    {
        // Zero is handled first, since otherwise it would fall under the 1e-6 threshold and print
        // in exponent form.
        if (value == 0) return "0";

        double absVal = Math.Abs(value);
        // Very large or very small magnitudes use six-decimal scientific notation, so 12345678901
        // becomes "1.234568E+010". Other values use up to ten significant digits, so 0.5 stays
        // "0.5".
        if (absVal >= 1e10 || absVal < 1e-6)
            return value.ToString("E6", CultureInfo.InvariantCulture);

        return value.ToString("G10", CultureInfo.InvariantCulture);
    }

    #endregion

    #region Converter Commands

    /// <summary>
    /// The tuple assignment sets each property in turn, and each setter recomputes the conversion.
    /// The final state has the two units exchanged.
    /// </summary>
    [RelayCommand]
    private void SwapUnits() => (SelectedFromUnit, SelectedToUnit) = (SelectedToUnit, SelectedFromUnit);

    [RelayCommand]
    private void CopyResult() { if (!string.IsNullOrEmpty(Result) && _clipboardService != null) _clipboardService.SetText(Result); }

    [RelayCommand]
    private void CopyFormula() { if (!string.IsNullOrEmpty(Formula) && _clipboardService != null) _clipboardService.SetText(Formula); }

    [RelayCommand]
    private void CopyCellResult() { if (!string.IsNullOrEmpty(CellResult) && _clipboardService != null) _clipboardService.SetText(CellResult); }

    [RelayCommand]
    private void CopyFormulaRef() { if (!string.IsNullOrEmpty(FormulaRef) && _clipboardService != null) _clipboardService.SetText(FormulaRef); }

    [RelayCommand]
    private void ReplaceWithValue()
    {
        // Nothing happens while Excel is in cell edit mode. The delegate converts the selection's
        // values using the units selected at the time it runs.
        if (_excelOps == null || _excelOps.IsExcelEditing()) return;
        _excelOps.ReplaceSelection(values => CellValueConverter.ConvertToNumbers(values, SelectedFromUnit, SelectedToUnit));
    }

    [RelayCommand]
    private void ReplaceWithFormula()
    {
        if (_excelOps == null || _excelOps.IsExcelEditing()) return;
        _excelOps.ReplaceSelection(values => CellValueConverter.ConvertToFormulas(values, SelectedFromUnit, SelectedToUnit));
    }

    [RelayCommand]
    private void InsertResult()
    {
        // This inserts the typed-value Result, not CellResult. It does nothing when there is no
        // cell writer or the result is empty.
        if (_cellWriter == null || string.IsNullOrEmpty(Result)) return;
        _cellWriter.InsertValue(Result);
    }

    #endregion

    #region Unit Tree Feature

    /// <summary>
    /// These flags hold the expanded state of the converter and all-units sections. The converter
    /// section starts open.
    /// </summary>
    [ObservableProperty] private bool _isConverterExpanded = true;
    [ObservableProperty] private bool _isAllUnitsExpanded;

    /// <summary>
    /// UnitTreeRoot wraps a unit collection as a single root node, expanded by default, whose
    /// Children is that same collection instance.
    /// </summary>
    public class UnitTreeRoot(
        ObservableCollection<AllUnitsViewModel.UnitViewModel> units)
    {
        public bool IsExpanded { get; set; } = true;
        public ObservableCollection<AllUnitsViewModel.UnitViewModel> Children { get; } = units;
    }

    #endregion
}
