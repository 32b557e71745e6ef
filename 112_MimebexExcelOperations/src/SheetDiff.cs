using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// Represents the difference between two sheet snapshots.
/// </summary>
public record SheetDiff(
    IReadOnlyList<CellSnapshot> AddedCells,
    IReadOnlyList<CellChange> ModifiedCells,
    IReadOnlyList<string> RemovedCells)
{
    /// <summary>
    /// True exactly when TotalChanges is above zero.
    /// </summary>
    public bool HasChanges => AddedCells.Count > 0 || ModifiedCells.Count > 0 || RemovedCells.Count > 0;
    public int TotalChanges => AddedCells.Count + ModifiedCells.Count + RemovedCells.Count;

    /// <summary>
    /// Creates an empty diff (no changes).
    /// </summary>
    public static SheetDiff Empty => new([], [], []);

    /// <summary>
    /// Computes the diff between an initial snapshot and the current state.
    /// </summary>
    public static SheetDiff Compute(SheetSnapshot initial, SheetSnapshot current)
    {
        // Case-insensitive keys make "a1" and "A1" the same cell across both snapshots; two
        // addresses in one snapshot that differ only by case make ToDictionary throw.
        var initialDict = initial.Cells.ToDictionary(c => c.Address, StringComparer.OrdinalIgnoreCase);
        var currentDict = current.Cells.ToDictionary(c => c.Address, StringComparer.OrdinalIgnoreCase);

        var added = new List<CellSnapshot>();
        var modified = new List<CellChange>();
        var removed = new List<string>();

        // Find added and modified cells
        foreach (var (address, currentCell) in currentDict)
        {
            if (!initialDict.TryGetValue(address, out var initialCell))
            {
                added.Add(currentCell);
            }
            else if (initialCell.Value != currentCell.Value || initialCell.Formula != currentCell.Formula)
            {
                // A cell counts as modified only when Value or Formula differs; other CellSnapshot
                // properties are ignored.
                modified.Add(new CellChange(address, initialCell, currentCell));
            }
        }

        // Find removed cells
        foreach (var address in initialDict.Keys)
        {
            if (!currentDict.ContainsKey(address))
            {
                // Removed cells keep only the address, since there is no after-state.
                removed.Add(address);
            }
        }

        return new SheetDiff(added, modified, removed);
    }
}

/// <summary>
/// Represents a change to a cell.
/// </summary>
public record CellChange(
    string Address,
    CellSnapshot Before,
    CellSnapshot After);
