/*
 * Holds axis settings as a record of nullable, init-only properties, so one instance can carry any
 * subset of title, scale, number format, position, gridline and tick-label values, with null
 * wherever a value is not given.
 */
namespace Mimebex.Excel.WorkbookEngine;

public sealed record EngineAxisChange
{
    public bool? TitleVisible { get; init; }

    public string? Title { get; init; }

    public double? Minimum { get; init; }

    public double? Maximum { get; init; }

    public double? MajorUnit { get; init; }

    public double? MinorUnit { get; init; }

    public bool? Logarithmic { get; init; }

    public double? LogBase { get; init; }

    public string? NumberFormat { get; init; }

    public EngineAxisPosition? Position { get; init; }

    public bool? Reversed { get; init; }

    public bool? MajorGridlines { get; init; }

    public EngineTickLabelPosition? TickLabels { get; init; }
}
