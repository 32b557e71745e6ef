/*
 * Immutable request with a required NameAction and name, plus optional RefersTo and workbook
 * strings.
 */
using System;

namespace Mimebex.Excel.Operations;

public record ManageNamesRequest
{
    public required NameAction Action { get; init; }
    public required string Name { get; init; }
    public string? RefersTo { get; init; }
    public string? Workbook { get; init; }
}
