/*
 * Runs async delegates so that they start on Excel's main thread. Run starts the delegate through
 * Task.Factory.StartNew with the shared Instance as its scheduler. QueueTask then hands the task
 * to ExcelAsyncUtil.QueueAsMacro, and PostCallback executes it when Excel runs that queued macro.
 * Unwrap returns the inner task, so callers await the delegate's own work and not just its start.
 */
using ExcelDna.Integration;

namespace Mimebex.PO.Addin;

/// <summary>
/// A TaskScheduler that schedules tasks to run on Excel's main thread.
/// </summary>
public class ExcelAsyncTaskScheduler : TaskScheduler
{
    internal static ExcelAsyncTaskScheduler Instance { get; } = new ExcelAsyncTaskScheduler();

    public static Task Run(Func<Task> function)
    {
        return Task<Task>
            .Factory
            .StartNew(
                function,
                CancellationToken.None,
                TaskCreationOptions.DenyChildAttach,
                Instance)
            .Unwrap();
    }

    public static Task<T> Run<T>(Func<Task<T>> function)
    {
        return Task<Task<T>>
            .Factory
            .StartNew(
                function,
                CancellationToken.None,
                TaskCreationOptions.DenyChildAttach,
                Instance)
            .Unwrap();
    }

    protected override void QueueTask(Task task)
    {
        ExcelAsyncUtil.QueueAsMacro(PostCallback, task);
    }

    /// <summary>
    /// Returning false keeps every task off the calling thread, so each one waits for the macro
    /// queue.
    /// </summary>
    protected override bool TryExecuteTaskInline(Task task,
                                                 bool   taskWasPreviouslyQueued)
    {
        // Not needed
        return false;
    }

    protected override IEnumerable<Task>? GetScheduledTasks()
    {
        // Not supported
        return [];
    }

    private void PostCallback(object obj)
    {
        var asyncTask = (Task)obj;
        TryExecuteTask(asyncTask);
    }
}
