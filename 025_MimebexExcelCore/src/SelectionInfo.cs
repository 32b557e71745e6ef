namespace Mimebex.Excel.Core;

/// <summary>
/// Information about the current Excel selection.
/// </summary>
public record SelectionInfo : IReportsError
{
    /// <summary>
    /// Every member is nullable, so an instance may hold only Error.
    /// </summary>
    public string? ActiveCell { get; init; }
    public string? SelectedRange { get; init; }
    public string? SheetName { get; init; }
    public object? Value { get; init; }
    public string? Error { get; init; }
}
