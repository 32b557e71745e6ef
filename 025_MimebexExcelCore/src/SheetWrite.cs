namespace Mimebex.Excel.Core;

/// <summary>
/// A batch of cell updates for one sheet; a null sheet name means the active sheet.
/// </summary>
/// <param name="SheetName">The target sheet's name, or null for the active sheet.</param>
/// <param name="Updates">The cell updates to apply.</param>
public record SheetWrite(string? SheetName, IReadOnlyList<CellUpdate> Updates)
{
    /// <summary>Builds a write to the active sheet.</summary>
    public static SheetWrite Create(params CellUpdate[] updates) => new SheetWrite(null, updates);

    /// <summary>Builds a write to the named sheet.</summary>
    public static SheetWrite ForSheet(string sheetName, params CellUpdate[] updates) => new SheetWrite(sheetName, updates);
}
