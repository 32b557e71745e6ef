namespace Mimebex.Excel.WorkbookEngine;

/// <summary>A sheet's PivotTables.</summary>
public interface IEnginePivots
{
    /// <summary>The PivotTables on a sheet, each with its source and report location; empty when the sheet has none.</summary>
    IReadOnlyList<EnginePivot> GetPivots(string sheet);
}
