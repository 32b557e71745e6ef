/*
 * Describes one conditional format rule as an immutable record: every initializer must set Type
 * and Formula, while the comparison, second formula and format values may stay null.
 */
namespace Mimebex.Excel.WorkbookEngine;

public sealed record EngineConditionalFormatRule
{
    public required EngineConditionalFormatType Type { get; init; }

    /// <summary>Only with <see cref="EngineConditionalFormatType.CellValue"/>.</summary>
    public EngineComparison? Comparison { get; init; }

    public required string Formula { get; init; }

    /// <summary>Only with <see cref="EngineConditionalFormatType.CellValue"/>
    /// and the between comparisons.</summary>
    public string? Formula2 { get; init; }

    public string? FillColor { get; init; }

    public string? FontColor { get; init; }

    public bool? Bold { get; init; }

    /// <summary>
    /// Not nullable, so it is false whenever an initializer leaves it unset.
    /// </summary>
    public bool StopIfTrue { get; init; }
}
