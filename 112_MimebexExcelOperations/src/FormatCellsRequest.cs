/*
 * Immutable request that pairs a required range string with a required CellFormat, plus an
 * optional workbook.
 */
using System;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

public record FormatCellsRequest
{
    public required string Range { get; init; }
    public required CellFormat Format { get; init; }
    public string? Workbook { get; init; }
}
