using System;
using System.Threading.Tasks;
using ExcelDna.Integration;
using Microsoft.Extensions.Logging;

namespace Mimebex.XllExpress.Module.Licensing;

/// <summary>
/// Recalculates every formula in Excel after the licence changes, retrying when Excel refuses.
/// Excel can throw from its calculation engine while a workbook is in a restricted state; give it
/// a few seconds to settle, then try again.
/// </summary>
internal sealed class LicenceRecalc
{
    /// <summary>
    /// Counts the first try as well, so with 3 there are at most two retries. They come after waits
    /// of 1 s and then 2 s, because ForExcel waits attempt seconds.
    /// </summary>
    internal const int MaxAttempts = 3;

    // Queues work onto Excel's thread as a macro.
    private readonly Action<Action> _queueOnExcelThread;
    private readonly Action _calculateFull;
    private readonly Func<int, Task> _beforeRetry;
    private readonly ILogger _logger;

    /// <summary>
    /// The three delegates let the queueing, the calculation and the wait be replaced; ForExcel
    /// wires in the Excel ones.
    /// </summary>
    public LicenceRecalc(Action<Action> queueOnExcelThread, Action calculateFull, Func<int, Task> beforeRetry, ILogger logger)
    {
        _queueOnExcelThread = queueOnExcelThread;
        _calculateFull = calculateFull;
        _beforeRetry = beforeRetry;
        _logger = logger;
    }

    public static LicenceRecalc ForExcel(ILogger logger) => new(
        queueOnExcelThread: work => ExcelAsyncUtil.QueueAsMacro(() => work()),
        calculateFull: () => ((dynamic)ExcelDnaUtil.Application).CalculateFull(),
        beforeRetry: attempt => Task.Delay(TimeSpan.FromSeconds(attempt)),
        logger: logger);

    public void Queue() => Queue(1);

    private void Queue(int attempt)
    {
        _queueOnExcelThread(() =>
        {
            // The filter sends tries 1 and 2 to the retry branch. The last try falls to the second
            // catch, so a failure is logged and never escapes into Excel's macro queue.
            try { _calculateFull(); }
            catch (Exception ex) when (attempt < MaxAttempts)
            {
                _logger.LogWarning(ex, "Excel refused the full recalculation after a licence change (try {Attempt} of {MaxAttempts}); trying again", attempt, MaxAttempts);
                // The retry is queued as a new macro after the delay, rather than waiting inside
                // this one, so the Excel thread is not held during the wait.
                _beforeRetry(attempt).ContinueWith(_ => Queue(attempt + 1), TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Excel refused the full recalculation after a licence change {MaxAttempts} times; cells calculated before the change keep their values until Ctrl+Alt+F9", MaxAttempts);
            }
        });
    }
}
