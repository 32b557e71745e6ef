using System.Collections.Generic;

namespace Mimebex.Excel.Core.Snapshots;

/// <summary>
/// Captured ListObject (Excel Table) state: name, A1 range (address without $, incl. header/total
/// rows), the ShowHeaderRow/ShowTotals flags, an optional built-in style name and the column names.
/// </summary>
public sealed record TableState(string Name, string Range, bool ShowHeader, bool ShowTotals, string? Style, IReadOnlyList<string> Columns);
