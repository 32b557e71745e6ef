namespace Mimebex.Excel.Core;

/// <summary>
/// Sent on the add-in's messenger when the Excel selection changes: the selected range's address
/// and the value of its top-left cell (null when blank).
/// </summary>
public sealed record SelectionChanged(string Address, object? Value);
