namespace Mimebex.Excel.Core;

/// <summary>
/// A cell's formatting. A <c>null</c> member leaves that piece of formatting alone. Record equality
/// lets identical formats be grouped and written once.
/// </summary>
public sealed record CellFormat
{
    public bool? Bold { get; init; }
    public bool? Italic { get; init; }
    public string? FontColor { get; init; }
    public string? BackgroundColor { get; init; }
    public string? NumberFormat { get; init; }
    public string? HorizontalAlignment { get; init; }
    public string? BorderStyle { get; init; }
    public string? BorderColor { get; init; }
    public bool? WrapText { get; init; }
}
