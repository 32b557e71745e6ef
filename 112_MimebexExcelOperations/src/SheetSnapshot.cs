namespace Mimebex.Excel.Operations;

/// <summary>
/// Represents a snapshot of a single worksheet's state.
/// </summary>
public record SheetSnapshot(
    string SheetName,
    IReadOnlyList<CellSnapshot> Cells)
{
    /// <summary>
    /// Creates an empty sheet snapshot.
    /// </summary>
    public static SheetSnapshot Empty(string sheetName = "Sheet1") => new(sheetName, []);

    /// <summary>
    /// Gets a cell by address, or null if not present.
    /// </summary>
    public CellSnapshot? GetCell(string address) =>
        Cells.FirstOrDefault(c => c.Address.Equals(address, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Gets the bounds of the data in this sheet.
    /// </summary>
    public int MaxRow => Cells.Count > 0 ? Cells.Max(c => Core.CellAddress.Parse(c.Address).Row) : 0;
    /// <summary>
    /// Both bounds parse every cell address on each read, so each costs a full pass over Cells; a
    /// snapshot with no cells reports 0 for both.
    /// </summary>
    public int MaxColumn => Cells.Count > 0 ? Cells.Max(c => Core.CellAddress.Parse(c.Address).Column) : 0;
}
