namespace Mimebex.Excel.Core;

/// <summary>A cell in the live document that already holds content.</summary>
public sealed record OccupiedCell(string Address, string CurrentValue);
