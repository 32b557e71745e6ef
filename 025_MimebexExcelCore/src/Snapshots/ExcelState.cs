namespace Mimebex.Excel.Core.Snapshots;

/// <summary>
/// In-memory, immutable view of a workbook's non-cell state — data validation, conditional formats, page setup.
/// The wire-format DTO equivalents live in the <c>Wire</c> namespace.
/// </summary>
public sealed record ValidationState(
    string Range,
    string? Type,
    string? Comparison,
    string? Formula,
    string? Formula2)
{
    /// <summary>
    /// Defaults to true when no initializer sets it; like the other init properties, it still
    /// counts in record equality.
    /// </summary>
    public bool AllowBlank { get; init; } = true;

    public string? InputTitle { get; init; }

    public string? InputMessage { get; init; }

    public string? ErrorTitle { get; init; }

    public string? ErrorMessage { get; init; }
}

public sealed record PageSetupState(
    string? PrintArea,
    string? Orientation,
    int? FitToPagesWide,
    int? FitToPagesTall,
    string? PrintTitleRows);

/// <summary>
/// An empty Formula string counts as no formula, so IsFormula is false for it.
/// </summary>
public sealed record CellState(
    string Address,
    object? Value,
    string? Formula,
    CellFormat? Format)
{
    /// <summary>True when this cell carries a formula rather than a hard value.</summary>
    public bool IsFormula => !string.IsNullOrEmpty(Formula);

    /// <summary>The cached result of a formula cell; <c>null</c> when none was captured.</summary>
    public object? Cached { get; init; }

    /// <summary>The A1 range an array formula spans; <c>null</c> when there is none.</summary>
    public string? ArrayRange { get; init; }

    /// <summary>True for a legacy CSE array formula (<c>t="array"</c>).</summary>
    public bool LegacyArray { get; init; }
}

/// <summary>
/// Record equality compares Limits by list reference, not element by element.
/// </summary>
public sealed record ConditionalFormatState(
    string Type,
    string Range,
    int Priority,
    bool StopIfTrue,
    string? Formula,
    string? Formula2,
    IReadOnlyList<string>? Limits,
    string? Fill)
{
    public string? FontColor { get; init; }

    public bool? Bold { get; init; }
}
