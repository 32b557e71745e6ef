using Mimebex.Excel.Core;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Interop;

using Excel = Microsoft.Office.Interop.Excel;

/// <content>The page setup of a sheet.</content>
public sealed partial class ComWorkbookEngine
{
    /// <inheritdoc />
    public EnginePageSetup GetPageSetup(string sheet)
    {
        return Target(() =>
        {
            Excel.PageSetup setup = Sheet(sheet).PageSetup;

            // With `FitToPagesWide`/`Tall` taking over, the zoom is `False` — "fit to" rather than a zoom percentage.
            bool fittedToPages = setup.Zoom is bool zoomedToFit && !zoomedToFit;

            // The print area and title rows are reported without '$', and an empty value is
            // reported as null.
            return new EnginePageSetup(
                NullIfEmpty(setup.PrintArea?.Replace("$", "", StringComparison.Ordinal)),
                setup.Orientation == Excel.XlPageOrientation.xlLandscape
                    ? EnginePageOrientation.Landscape
                    : EnginePageOrientation.Portrait,
                fittedToPages ? Pages(setup.FitToPagesWide) : null,
                fittedToPages ? Pages(setup.FitToPagesTall) : null,
                NullIfEmpty(setup.PrintTitleRows?.Replace("$", "", StringComparison.Ordinal)));
        }, $"reading the page setup of '{sheet}'");
    }

    /// <inheritdoc />
    public void SetPageSetup(string sheet, EnginePageSetupChange change)
    {
        ArgumentNullException.ThrowIfNull(change);

        Excel.Worksheet worksheet = Sheet(sheet);
        // Only null skips the print area. An empty string is passed through as is, while a
        // non-empty one is resolved and rewritten as an absolute A1 address.
        string? printArea = change.PrintArea is { Length: > 0 } reference
            ? Range(worksheet, reference).Address[ReferenceStyle: Excel.XlReferenceStyle.xlA1]
            : change.PrintArea;
        string? titles = change.PrintTitleRows is { Length: > 0 }
            ? EngineChecks.TitleRows(change.PrintTitleRows)
            : change.PrintTitleRows;

        // Page counts are checked before anything is written, so a bad count leaves the sheet
        // untouched.
        if (change.FitToPagesWide is { } wide) { EngineChecks.Pages(wide, nameof(change.FitToPagesWide)); }
        if (change.FitToPagesTall is { } tall) { EngineChecks.Pages(tall, nameof(change.FitToPagesTall)); }

        Excel.Application app = App;
        Change(() =>
        {
            // The page setup is recalculated as it's written, and on a sheet with charts on it that's slow and
            // chatty (<https://learn.microsoft.com/office/vba/api/excel.application.printcommunication>).
            bool communicating = app.PrintCommunication;
            app.PrintCommunication = false;
            // The finally puts PrintCommunication back to its earlier value even when a write
            // fails part-way.
            try
            {
                Excel.PageSetup setup = worksheet.PageSetup;
                if (printArea is not null) { setup.PrintArea = printArea; }
                if (change.Orientation is { } orientation)
                {
                    setup.Orientation = orientation == EnginePageOrientation.Landscape
                        ? Excel.XlPageOrientation.xlLandscape
                        : Excel.XlPageOrientation.xlPortrait;
                }

                // The count is what applies — but it only does from `Zoom = False`. Handed to a sheet at 100%, the
                // page count is quietly a zoom instead, and the page still isn't the size asked for.
                if ((change.FitToPagesWide is not null || change.FitToPagesTall is not null)
                    && setup.Zoom is not bool or true)
                {
                    // Both counts are reset to False after leaving the zoom. A direction not given
                    // in the change then has no page limit instead of keeping an old count.
                    setup.Zoom = false;
                    setup.FitToPagesWide = false;
                    setup.FitToPagesTall = false;
                }

                if (change.FitToPagesWide is { } width)
                {
                    // A count of 0 means no limit in that direction, which Excel takes as False.
                    setup.FitToPagesWide = width == 0 ? false : width;
                }

                if (change.FitToPagesTall is { } height)
                {
                    setup.FitToPagesTall = height == 0 ? false : height;
                }

                // As with the print area, an empty string is written rather than skipped.
                if (titles is not null) { setup.PrintTitleRows = titles; }
            }
            finally
            {
                Restore(() => app.PrintCommunication = communicating);
            }
        }, $"changing the page setup of '{sheet}'");
    }
}
