/*
 * Immutable request with a required StructureAction and optional sheet, workbook, position and
 * name.
 */
using System;

namespace Mimebex.Excel.Operations;

public record ModifyStructureRequest
{
    public required StructureAction Action { get; init; }
    public string? SheetName { get; init; }
    public string? Workbook { get; init; }
    public int? Position { get; init; }
    /// <summary>
    /// When an initializer omits Count, it is 1.
    /// </summary>
    public int Count { get; init; } = 1;
    public string? Name { get; init; }
}
