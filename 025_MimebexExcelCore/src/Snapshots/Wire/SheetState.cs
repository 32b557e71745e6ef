using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Mimebex.Excel.Core.Snapshots.Wire;

/// <summary>State of one sheet at snapshot time.</summary>
public sealed record SheetStateDto
{
    /// <summary>
    /// The required modifier is enforced by System.Text.Json, so deserializing a sheet object
    /// without "Name" throws instead of producing a nameless sheet.
    /// </summary>
    public required string Name { get; init; }
    /// <summary>
    /// A "Cells" property missing from the JSON keeps this empty default, so a round-tripped empty
    /// sheet reads back as an empty list. Unlike the nullable lists below, it is never left out
    /// when writing, so an empty sheet still writes an empty array.
    /// </summary>
    public IReadOnlyList<CellStateDto> Cells { get; init; } = System.Array.Empty<CellStateDto>();
    /// <summary>
    /// Charts follow the same rule as Cells: an empty default when absent on read, and always
    /// written, even when empty.
    /// </summary>
    public IReadOnlyList<ChartDefinitionDto> Charts { get; init; } = System.Array.Empty<ChartDefinitionDto>();

    /// <summary>
    /// Per-column widths in points, keyed by 1-based column index (string-encoded for JSON keys).
    /// Sparse — only columns the user has set or autofit are present.
    /// </summary>
    public IReadOnlyDictionary<string, double> ColumnWidths { get; init; } = new Dictionary<string, double>();

    /// <summary>Per-row heights in points, keyed by 1-based row index (string-encoded for JSON keys). Sparse.</summary>
    public IReadOnlyDictionary<string, double> RowHeights { get; init; } = new Dictionary<string, double>();

    /// <summary>Conditional-format rules on this sheet. Omitted from the wire shape when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<ConditionalFormatDto>? ConditionalFormats { get; init; }

    /// <summary>Data-validation rules on this sheet. Omitted from the wire shape when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<ValidationDto>? Validations { get; init; }

    /// <summary>Per-sheet print settings. Omitted from the wire shape when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PageSetupDto? PageSetup { get; init; }

    /// <summary>Structured tables (ListObjects) on this sheet. Omitted from the wire shape when null.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<TableDto>? Tables { get; init; }
}

/// <summary>One structured table / ListObject — name + range, with optional shape and style.</summary>
public sealed record TableDto
{
    /// <summary>
    /// Required on both construction and deserialization; a table entry without a name is rejected.
    /// </summary>
    public required string Name { get; init; }
    /// <summary>
    /// Required like Name; this property sets no format of its own for the range string, so the
    /// value is carried through as written.
    /// </summary>
    public required string Range { get; init; }

    /// <summary>True ⇒ no header row. Defaults to false (header row present).</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool NoHeader { get; init; }

    /// <summary>True ⇒ show the totals footer row. Defaults to false.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool ShowTotals { get; init; }

    /// <summary>
    /// Built-in or custom table style name (<c>"TableStyleMedium2"</c>,
    /// <c>"MyBlueStyle"</c>, etc.). <c>null</c> = use the default style.
    /// </summary>
    public string? Style { get; init; }

    /// <summary>
    /// Optional per-column header names. Empty list = use the names from the row above
    /// the range (or synthetic <c>"Column1"</c>, … if no such row).
    /// </summary>
    public IReadOnlyList<string> Columns { get; init; } = System.Array.Empty<string>();
}

/// <summary>One data-validation rule, wire shape.</summary>
public sealed record ValidationDto
{
    /// <summary>A1-style range (single cell or rectangle, e.g. <c>Sheet1!B5:B100</c>).</summary>
    public required string Range { get; init; }

    /// <summary>Validation type id — <c>List</c>, <c>Whole</c>, <c>Decimal</c>, <c>Date</c>,
    /// <c>TextLength</c>, <c>Custom</c>.</summary>
    public required string Type { get; init; }

    /// <summary>Comparison operator — <c>Between</c>, <c>NotBetween</c>, <c>EqualTo</c>,
    /// <c>NotEqualTo</c>, <c>GreaterThan</c>, <c>LessThan</c>, <c>GreaterThanOrEqualTo</c>,
    /// <c>LessThanOrEqualTo</c>. Null/empty for <c>List</c>, <c>Custom</c>, <c>TextLength</c>-with-Between-style.</summary>
    public string? Comparison { get; init; }

    /// <summary>
    /// Primary operand. For <c>List</c>: a literal CSV (<c>Alpha,Beta,Gamma</c>)
    /// or an Excel range ref (<c>=A1:A5</c>). For numeric/date types: the lower bound
    /// (or sole operand with non-between comparisons). For <c>Custom</c>: a formula
    /// evaluated to TRUE/FALSE.
    /// </summary>
    public required string Formula { get; init; }

    /// <summary>Secondary operand. Used for <c>Between</c>/<c>NotBetween</c> as the upper bound;
    /// ignored otherwise.</summary>
    public string? Formula2 { get; init; }

    /// <summary>True ⇒ a blank (empty) cell fails validation. Defaults to false.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool RejectBlank { get; init; }

    /// <summary>Title shown on the input prompt (tooltip when the cell is selected). Optional.</summary>
    public string? InputTitle { get; init; }

    /// <summary>Body of the input prompt. Optional, but only rendered if <see cref="InputTitle"/> or this is set.</summary>
    public string? InputMessage { get; init; }

    /// <summary>Title shown on the error dialog when an entry fails validation. Optional.</summary>
    public string? ErrorTitle { get; init; }

    /// <summary>Body of the error dialog. Optional, but only rendered if any error field is set.</summary>
    public string? ErrorMessage { get; init; }
}

/// <summary>Per-sheet page setup (print area/orientation/titles/fit).</summary>
public sealed record PageSetupDto
{
    /// <summary>
    /// Print area as an A1-style range, optionally sheet-qualified — e.g.
    /// <c>A1:D50</c> or <c>Sheet1!A1:D50</c>. Null = print the full used range.
    /// </summary>
    public string? PrintArea { get; init; }

    /// <summary>Portrait or Landscape. Null = inherit from Excel default (portrait).</summary>
    public string? Orientation { get; init; }

    /// <summary>Number of pages to fit the sheet onto horizontally. Paired with
    /// <see cref="FitToPagesTall"/>; either null ⇒ no fit-to-page, scale-only.</summary>
    public int? FitToPagesWide { get; init; }
    /// <summary>
    /// Unlike the sheet-level optional parts, this pair has no JsonIgnore attribute, so whether a
    /// null is left out of the JSON depends only on the serializer options in use. Reading one
    /// bound without the other means no fit-to-page, per the note on FitToPagesWide.
    /// </summary>
    public int? FitToPagesTall { get; init; }

    /// <summary>Top rows to repeat on every printed page (e.g. <c>$1:$1</c>). Null = none.</summary>
    public string? PrintTitleRows { get; init; }
}
