using System.Text.Json.Serialization;

namespace Mimebex.Excel.Core.Snapshots.Wire;

/// <summary>An Excel conditional-formatting rule (highlight-cells / colour-scales / data-bars /
/// icon-sets).</summary>
public sealed record ConditionalFormatDto
{
    /// <summary>Rule type.</summary>
    public required string Type { get; init; }

    /// <summary>The range the rule applies to.</summary>
    public required string Range { get; init; }

    /// <summary>Evaluation priority — lower number = higher priority.</summary>
    public int Priority { get; init; }

    /// <summary>Whether to stop evaluating lower-priority rules when this one matches.</summary>
    public bool StopIfTrue { get; init; }

    /// <summary>The rule's primary formula, for formula-driven rules.</summary>
    public string? Formula { get; init; }

    /// <summary>The rule's secondary formula, for range-endpoint rules.</summary>
    public string? Formula2 { get; init; }

    /// <summary>Threshold limits (e.g. icon-set cut-off values).</summary>
    public IReadOnlyList<string> Limits { get; init; } = Array.Empty<string>();

    /// <summary>The rule's fill colour, lifted from its style so a consumer can apply it
    /// directly.</summary>
    public string? Fill { get; init; }

    /// <summary>The rule's font colour, lifted from its style; omitted when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? FontColor { get; init; }

    /// <summary>The rule's bold setting, lifted from its style; omitted when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Bold { get; init; }
}

/// <summary>One cell's serialized state.</summary>
public sealed record CellStateDto
{
    /// <summary>The cell's A1-form address.</summary>
    public required string Address { get; init; }

    /// <summary>The cell's value (JSON-encoded constant).</summary>
    public object? Value { get; init; }

    /// <summary>The cell's formula text, prefixed with <c>=</c>; <c>null</c> for a value cell.</summary>
    public string? Formula { get; init; }

    /// <summary>The cell's formatting.</summary>
    public CellFormatDto? Format { get; init; }

    /// <summary>The cell's cached value (paired with <see cref="Formula"/>).</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public object? Cached { get; init; }

    /// <summary>The cell's array range; omitted when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ArrayRange { get; init; }

    /// <summary>Whether the cell's formula is a legacy array formula; omitted when false.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool LegacyArray { get; init; }
}

/// <summary>A cell's formatting. Every attribute is null when its effective value equals the
/// workbook's StyleCatalog default, so a default-formatted cell round-trips to <c>null</c> at the
/// <see cref="CellStateDto.Format"/> level.</summary>
public sealed record CellFormatDto
{
    /// <summary>Bold font weight, or <c>null</c> when not bold.</summary>
    public bool? Bold { get; init; }

    /// <summary>Italic font style, or <c>null</c> when not italic.</summary>
    public bool? Italic { get; init; }

    /// <summary>Font color as an Excel color id, or <c>null</c> for the default scheme color.</summary>
    public string? FontColor { get; init; }

    /// <summary>Background fill color as an Excel color id, or <c>null</c> for no fill.</summary>
    public string? BackgroundColor { get; init; }

    /// <summary>Excel number format code (<c>yyyy-mm-dd</c> / <c>#,##0.00</c> / <c>0.0%</c>), or
    /// <c>null</c> when General.</summary>
    public string? NumberFormat { get; init; }

    /// <summary>Horizontal alignment (<c>Left</c> / <c>Center</c> / <c>Right</c>), or
    /// <c>null</c> for default alignment.</summary>
    public string? HorizontalAlignment { get; init; }

    /// <summary>Border line style (<c>Thin</c> / <c>Thick</c>), or <c>null</c> for no border.</summary>
    public string? BorderStyle { get; init; }

    /// <summary>Border line color as an Excel color id, or <c>null</c> for the default.</summary>
    public string? BorderColor { get; init; }

    /// <summary>Wrap-text enablement, or <c>null</c> when disabled.</summary>
    public bool? WrapText { get; init; }
}

/// <summary>A workbook-level named range.</summary>
public sealed record NamedRangeDto
{
    /// <summary>The defined name itself (<c>Sales</c> / <c>TaxRate</c> / <c>RateTable</c>).</summary>
    public required string Name { get; init; }

    /// <summary>What the name refers to. A range (<c>'Sheet1'!$A$1:$A$10</c>), a constant
    /// (<c>42</c>), or a formula. Stored verbatim with the leading <c>=</c> preserved.</summary>
    public string RefersTo { get; init; } = "";

    /// <summary>An optional developer note.</summary>
    public string? Comment { get; init; }

    /// <summary>The name's cached value — typically the range's pre-fetched value, or the
    /// constant's value; omitted when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public object? Cached { get; init; }
}
