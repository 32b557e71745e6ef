namespace Mimebex.Content.V2.Packs.ExcelDna;

using Mimebex.Excel.Core;
using global::ExcelDna.Integration;
using Microsoft.Office.Interop.Excel;
using Mimebex.XllExpress.Extensibility.Services;

// ---------------------------------------------------------------------------
//  ExcelWorkbookNameMap — a workbook-name source over the live COM
//  Application: enumerates the active workbook's existing defined names.
//
//  Reads the names on Excel's own thread (queued as a macro): each name's
//  RefersTo string, keyed by the name itself. With no active workbook the
//  map is empty.
// ---------------------------------------------------------------------------

public sealed class ExcelWorkbookNameMap : IWorkbookNameMap
{
    private readonly IExcelApplicationProvider _appProvider;
    private readonly Action<Action> _queueOnExcelThread;

    public ExcelWorkbookNameMap(IExcelApplicationProvider appProvider)
        : this(appProvider, QueueOnExcelThread)
    {
    }

    public ExcelWorkbookNameMap(
        IExcelApplicationProvider appProvider,
        Action<Action> queueOnExcelThread)
    {
        ArgumentNullException.ThrowIfNull(appProvider);
        ArgumentNullException.ThrowIfNull(queueOnExcelThread);
        _appProvider = appProvider;
        _queueOnExcelThread = queueOnExcelThread;
    }

    public Task<IReadOnlyDictionary<string, string>> GetNamesAsync(
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Continuations run off the caller's thread, so an awaiter does not resume inline on
        // Excel's thread inside the queued macro.
        var tcs = new TaskCompletionSource<IReadOnlyDictionary<string, string>>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        _queueOnExcelThread(() =>
        {
            try
            {
                // The token is checked again because it may be cancelled between queueing and the
                // macro actually running.
                cancellationToken.ThrowIfCancellationRequested();
                tcs.TrySetResult(ReadNames(_appProvider.GetApplication()));
            }
            catch (Exception ex)
            {
                // Every failure, including cancellation and a failed cast of the application,
                // reaches the caller through the task instead of escaping into Excel's macro
                // queue.
                tcs.TrySetException(ex);
            }
        });
        return tcs.Task;
    }

    /// <summary>
    /// The active workbook's defined names, keyed case-insensitively by name
    /// and valued by each name's RefersTo string (empty when it has none).
    /// No active workbook yields an empty map. Must run on Excel's thread
    /// (the COM reads).
    /// </summary>
    internal static IReadOnlyDictionary<string, string> ReadNames(object application)
    {
        ArgumentNullException.ThrowIfNull(application);
        var app = (Application)application;
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // No workbook open: an empty map rather than an exception.
        var wb = app.ActiveWorkbook;
        if (wb is null)
        {
            return dict;
        }

        foreach (Name name in wb.Names)
        {
            // Indexer assignment rather than Add: a later name that differs from an earlier one
            // only by case overwrites it instead of throwing. A null RefersTo is stored as "".
            dict[name.Name] = name.RefersTo?.ToString() ?? "";
        }
        return dict;
    }

    private static void QueueOnExcelThread(Action action) =>
        ExcelAsyncUtil.QueueAsMacro(new ExcelAction(() => action()));
}
