namespace Mimebex.Excel.WorkbookEngine;

/// <summary>One of a workbook's sheets, and whether it is the active one.</summary>
public sealed record EngineSheet(string Name, bool IsActive, bool IsVisible)
{
    /// <summary>The sheet's name, as the tabs show it.</summary>
    public string Name { get; init; } = Name;

    /// <summary>Whether this is the workbook's active sheet.</summary>
    public bool IsActive { get; init; } = IsActive;

    /// <summary>Whether the sheet is shown, rather than hidden.</summary>
    public bool IsVisible { get; init; } = IsVisible;
}
