/*
 * Two immutable records group read-only string lists, one adding a flag.
 */
using System.Collections.Generic;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// Record equality compares the list references, not the lists' contents.
/// </summary>
public sealed record OccupiedCells(IReadOnlyList<string> Cells, IReadOnlyList<string> Spills);

public sealed record ClearOutcome(bool ClearedOthers, IReadOnlyList<string> Kept);
