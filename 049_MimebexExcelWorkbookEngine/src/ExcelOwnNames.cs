namespace Mimebex.Excel.WorkbookEngine;

/// <summary>
/// Names Excel itself defines rather than the author. They come back from
/// the reader alongside the defined names, and are skipped rather than
/// refused: a workbook with autofilter or print settings in it is ordinary,
/// and the author did not write those names.
/// </summary>
public static class ExcelOwnNames
{
    /// <summary>
    /// Any name starting with "_xl", in any letter case, counts as Excel's own without being
    /// listed. A null name throws.
    /// </summary>
    public static bool Contains(string name) =>
        name.StartsWith("_xl", StringComparison.OrdinalIgnoreCase) || BuiltIn.Contains(name);

    /// <summary>
    /// Matches ignore letter case.
    /// </summary>
    private static readonly HashSet<string> BuiltIn = new(StringComparer.OrdinalIgnoreCase)
    {
        "Print_Area", "Print_Titles", "_FilterDatabase", "Criteria", "Extract", "Database",
        "Consolidate_Area", "Sheet_Title", "Auto_Open", "Auto_Close", "Auto_Activate",
        "Auto_Deactivate", "Recorder", "Data_Form",
    };
}
