using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

using Mimebex.Excel.Core;
using Mimebex.XllExpress.Extensibility.Functions;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>An <see cref="ICellNavigator"/> driving Excel via DNA-delivered COM objects; the application object is late-bound (DNA returns it as an object).</summary>
[SuppressMessage("Maintainability", "CA1515", Justification = "Instantiated by name fallback in DI and by host registration")]
public sealed class ExcelCellNavigator : ICellNavigator
{
    private readonly IExcelApplicationProvider _excel;
    private readonly IUIDispatcher _dispatcher;
    private readonly ILogger<ExcelCellNavigator>? _logger;

    /// <summary>Creates the navigator.</summary>
    /// <param name="excel">The Excel application provider.</param>
    /// <param name="dispatcher">The UI dispatcher the navigation marshals through.</param>
    /// <param name="logger">Optional logger.</param>
    public ExcelCellNavigator(IExcelApplicationProvider excel, IUIDispatcher dispatcher, ILogger<ExcelCellNavigator>? logger = null)
    {
        _excel = excel;
        _dispatcher = dispatcher;
        _logger = logger;
    }

    /// <inheritdoc/>
    public void GoTo(string? address)
    {
        // A null or blank address returns at once, and nothing is queued.
        if (string.IsNullOrWhiteSpace(address))
        {
            return;
        }

        // Queued without waiting, so GoTo returns before the selection moves. Failures reach only
        // the log, never the caller.
        _dispatcher.BeginInvoke(() =>
        {
            try
            {
                dynamic excel = _excel.GetApplication();
                WorkbookAddress? parsed = WorkbookAddress.Parse(address);
                // Only an address that names a workbook goes through Workbooks, Worksheets and
                // Range. Anything else, including text Parse rejects, is handed whole to Range.
                dynamic target = parsed?.Workbook is { } workbookMoniker
                    ? excel.Workbooks[workbookMoniker].Worksheets[parsed.Sheet].Range[parsed.Reference]
                    : excel.Range(address);
                // False tells Goto not to scroll the target to the window's top-left corner.
                excel.Goto(target, false);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Could not select {Address}", address);
            }
        });
    }
}
