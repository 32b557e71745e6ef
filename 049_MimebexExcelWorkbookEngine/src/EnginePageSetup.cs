/*
 * Holds a sheet's print settings as one positional record, plus a change record whose init-only
 * properties are all nullable, so a change can carry any subset of the settings.
 */
namespace Mimebex.Excel.WorkbookEngine;

public sealed record EnginePageSetup(
    string? PrintArea,
    EnginePageOrientation Orientation,
    int? FitToPagesWide,
    int? FitToPagesTall,
    string? PrintTitleRows);

public sealed record EnginePageSetupChange
{
    public string? PrintArea { get; init; }

    public EnginePageOrientation? Orientation { get; init; }

    public int? FitToPagesWide { get; init; }

    public int? FitToPagesTall { get; init; }

    public string? PrintTitleRows { get; init; }
}
