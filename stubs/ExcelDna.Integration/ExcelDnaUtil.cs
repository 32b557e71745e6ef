// Stand-in for Excel-DNA (ExcelDna.Integration.ExcelDnaUtil), which no registry here serves.
// Excel cannot run here: there is no live Excel Application object and no loaded .xll, so both
// handles start empty; a host that plays Excel's part may set both.
namespace ExcelDna.Integration;

public static class ExcelDnaUtil
{
    /// <summary>The Excel Application COM object; null while no Excel is present.</summary>
    public static object? Application { get; set; }

    /// <summary>Full path of the loaded .xll; empty while no .xll is loaded.</summary>
    public static string XllPath { get; set; } = string.Empty;
}
