namespace Mimebex.Excel.WorkbookEngine;

/// <summary>
/// What the host computed. <c>Value</c> mirrors the .NET shapes both workbook
/// libraries accept: string, bool, double, DateTime, decimal, int, or null.
/// Error carries Excel's own failure text, when the formula has one.
///
/// Rows and Columns say how much of the range Value describes. Both workbook
/// libraries hand the formula host a flat array of at most
/// <see cref="MaxRows"/> × <see cref="MaxColumns"/> cells, anchored at the
/// defined name's own first cell; cells beyond what the name declared pad
/// with null. Absent means an extent was not reported: a worksheet name is
/// clipped at the sheet's used range rather than adapted to it. A formula
/// with either side absent still returns the one flat array, for either shape.
/// </summary>
public sealed record EngineEvaluation(
    object? Value,
    string? Error,
    int? Rows = null,
    int? Columns = null)
{
    /// <summary>The tallest range the core builds a formula argument for.</summary>
    public const int MaxRows = 100;

    /// <summary>The widest range the core builds a formula argument for.</summary>
    public const int MaxColumns = 50;
}
