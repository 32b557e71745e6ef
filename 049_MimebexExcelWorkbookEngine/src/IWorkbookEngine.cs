namespace Mimebex.Excel.WorkbookEngine;

/// <summary>A toolkit-agnostic handle on the Excel workbook it was opened over.</summary>
/// <remarks>
/// Wraps Excel's object model — cells, formats, structural operations (cell insert/delete),
/// sheet operations, Excel Tables, defined names, cell notes, charts, calculation, selection,
/// search, formula evaluation, images, PivotTables, row/column and worksheet visibility,
/// conditional formats, data-validation rules, and page setup — in one interface.
/// Workbook-level only: sheets and ranges are named by string, like defined names.
/// An engine's operations aren't safe to call concurrently — serialize across all calls.
/// </remarks>
public interface IWorkbookEngine : IEngineCells, IEngineFormats, IEngineStructure, IEngineSheets, IEngineTables, IEngineNames, IEngineNotes, IEngineCharts, IEngineCalculation, IEngineSelection, IEngineSearch, IEngineEvaluation, IEngineImages, IEnginePivots, IEngineVisibility, IEngineConditionalFormats, IEngineValidation, IEnginePageSetup
{
    /// <summary>Gets the workbook's name.</summary>
    string Name { get; }

    /// <summary>Gets the full path of the folder the workbook is saved in, or an empty string if never saved.</summary>
    string Path { get; }

    /// <summary>Gets whether the workbook has been saved since its last change.</summary>
    bool Saved { get; }

    /// <summary>Gets whether the workbook was opened read-only.</summary>
    bool ReadOnly { get; }

    /// <summary>Gets whether the workbook is the active one in its Excel application.</summary>
    bool IsActive { get; }
}
