/*
 * Immutable request that describes an operation on a spreadsheet object. Only Operation is
 * required, and every other property can be left unset.
 */
using System.Collections.Generic;
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

public record ModifyObjectRequest
{
    public required ObjectOperation Operation { get; init; }
    public string? SheetName { get; init; }
    /// <summary>
    /// ObjectType is a non-nullable enum, so when it is not set it holds the enum's default value
    /// rather than null.
    /// </summary>
    public SpreadsheetObjectType ObjectType { get; init; }
    public string? Id { get; init; }
    public SpreadsheetChartType? ChartType { get; init; }
    public string? SourceRange { get; init; }
    public IReadOnlyList<string>? Series { get; init; }
    public string? Categories { get; init; }
    public string? Title { get; init; }
    public string? Anchor { get; init; }
    public string? EndAnchor { get; init; }
    public string? Workbook { get; init; }
    public string? Style { get; init; }
}
