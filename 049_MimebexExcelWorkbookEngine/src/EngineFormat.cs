namespace Mimebex.Excel.WorkbookEngine;

/// <summary>
/// A cell's formatting as the workbook reports it: font, fill, alignment and
/// wrapping. Each setting is null when it was not reported.
/// </summary>
public sealed record EngineFormat
{
    public string? FontName { get; init; }

    /// <summary>Points.</summary>
    public double? FontSize { get; init; }

    /// <summary>
    /// Null means not reported; false means the workbook reported the style as off.
    /// </summary>
    public bool? Bold { get; init; }
    public bool? Italic { get; init; }
    public EngineUnderline? Underline { get; init; }
    public bool? Strikethrough { get; init; }

    /// <summary>Hex RGB, no leading '#'.</summary>
    public string? FontColor { get; init; }

    /// <summary>Hex RGB, no leading '#'.</summary>
    public string? FillColor { get; init; }

    public EngineHorizontalAlignment? HorizontalAlignment { get; init; }
    public EngineVerticalAlignment? VerticalAlignment { get; init; }
    /// <summary>
    /// Null leaves wrapping unreported; false states the cell does not wrap.
    /// </summary>
    public bool? WrapText { get; init; }
}
