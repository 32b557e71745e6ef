using ExcelDna.Integration;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core.Compatibility;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.Operations;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Content.V2.ExcelDna;

/// <summary>
/// The composed-content sink over the workbook engine: refuses a snapshot whose formulas call
/// functions the running Excel lacks, otherwise recreates it in the active workbook through
/// <see cref="ExcelStateSnapshotApplier"/> on Excel's own thread.
/// </summary>
public sealed class ComposedContentInserter : IComposedContentInserter
{
    private readonly IWorkbookEngineFactory _engines;
    private readonly ILogger<ComposedContentInserter> _logger;
    private readonly Action<Action> _queueOnExcelThread;

    public ComposedContentInserter(IWorkbookEngineFactory engines, ILogger<ComposedContentInserter> logger)
        : this(engines, logger, QueueOnExcelThread)
    {
    }

    public ComposedContentInserter(
        IWorkbookEngineFactory engines,
        ILogger<ComposedContentInserter> logger,
        Action<Action> queueOnExcelThread)
    {
        ArgumentNullException.ThrowIfNull(engines);
        ArgumentNullException.ThrowIfNull(queueOnExcelThread);
        _engines = engines;
        _logger = logger;
        _queueOnExcelThread = queueOnExcelThread;
    }

    public Task<ComposedContentResult> InsertSnapshotAsync(
        ExcelStateSnapshot snapshot,
        string contentId,
        ComposedContentScope scope = ComposedContentScope.WholeWorkbook,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        cancellationToken.ThrowIfCancellationRequested();

        // Names-only content lands without the sheets it was captured on.
        var landing = scope == ComposedContentScope.AddInWorkbook
            ? snapshot with { Sheets = [] }
            : snapshot;

        // Refused before anything is written: a formula the running Excel cannot calculate.
        var needed = NewerThan2016Functions.Find(landing.Formulas());
        var missing = RunningExcelFunctions.MissingOf(needed);
        if (missing.Count > 0)
        {
            return Task.FromResult(ComposedContentResult.Failed with { Refusal = NewerThan2016Functions.Refusal(needed, missing) });
        }

        var tcs = new TaskCompletionSource<ComposedContentResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        _queueOnExcelThread(() =>
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var applied = new ExcelStateSnapshotApplier(_engines, installLambda: null, _logger).Apply(landing);
                tcs.TrySetResult(new ComposedContentResult(true, applied.Sheets, applied.Names, applied.Charts)
                {
                    RefusedNames = applied.RefusedNames,
                });
            }
            catch (OperationCanceledException ex)
            {
                tcs.TrySetCanceled(ex.CancellationToken);
            }
            catch (Exception ex)
            {
                // A failed apply reports Failed rather than escaping into Excel's macro queue.
                _logger.LogError(ex, "Failed to insert content '{Id}'", contentId);
                tcs.TrySetResult(ComposedContentResult.Failed);
            }
        });
        return tcs.Task;
    }

    private static void QueueOnExcelThread(Action action) =>
        ExcelAsyncUtil.QueueAsMacro(new ExcelAction(() => action()));
}
