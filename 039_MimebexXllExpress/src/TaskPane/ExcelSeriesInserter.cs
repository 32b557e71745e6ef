using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;

using Mimebex.Excel.Core;
using Mimebex.XllExpress.Actipro;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>An <see cref="ISeriesInserter"/> writing the table at the active cell via DNA-delivered late-bound COM.</summary>
[SuppressMessage("Maintainability", "CA1515", Justification = "Instantiated by name fallback in DI and by host registration")]
public sealed class ExcelSeriesInserter : ISeriesInserter
{
    private readonly IExcelApplicationProvider _excel;
    private readonly IUIDispatcher _dispatcher;
    private readonly ILogger<ExcelSeriesInserter>? _logger;

    /// <summary>Creates the inserter.</summary>
    /// <param name="excel">The Excel application provider.</param>
    /// <param name="dispatcher">The UI dispatcher the write marshals through.</param>
    /// <param name="logger">Optional logger.</param>
    public ExcelSeriesInserter(IExcelApplicationProvider excel, IUIDispatcher dispatcher, ILogger<ExcelSeriesInserter>? logger = null)
    {
        _excel = excel;
        _dispatcher = dispatcher;
        _logger = logger;
    }

    /// <inheritdoc/>
    public void Insert(PlotSeries series)
    {
        ArgumentNullException.ThrowIfNull(series);

        // Built before dispatch, so the series is read on the calling thread and any indexing
        // error is thrown here, not in the queued work.
        object[,] table = Table(series);
        _dispatcher.BeginInvoke(() =>
        {
            try
            {
                dynamic excel = _excel.GetApplication();
                dynamic top = excel.ActiveCell;
                // Overwrites a block anchored at the active cell. Three points give a 4x2 range.
                top.Resize[table.GetLength(0), table.GetLength(1)].Value2 = table;
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Could not insert {Series}", series.Name);
            }
        });
    }

    /// <summary>Builds the insertion table: empty, non-finite Y cells, and a length (m)/(ft) X header when the x-name is "m" or "ft".</summary>
    public static object[,] Table(PlotSeries series)
    {
        // Row 0 holds headers and data starts at row 1. An empty series gives a header-only 1x2
        // table.
        var result = new object[series.X.Count + 1, 2];
        result[0, 0] = series.XName is "m" or "ft" ? "length (" + series.XName + ")" : series.XName;
        // Name "load" with unit "kN" gives "load (kN)". An empty unit leaves just the name.
        result[0, 1] = series.Unit.Length > 0 ? series.Name + " (" + series.Unit + ")" : series.Name;

        // The row count comes from X, so Y needs at least as many entries.
        for (int i = 0; i < series.X.Count; i++)
        {
            result[i + 1, 0] = series.X[i];
            // NaN and infinities become empty strings, so those cells show blank.
            result[i + 1, 1] = double.IsFinite(series.Y[i]) ? series.Y[i] : string.Empty;
        }

        return result;
    }
}
