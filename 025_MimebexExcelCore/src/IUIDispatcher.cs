namespace Mimebex.Excel.Core;

/// <summary>
/// Queues work onto the UI thread.
/// </summary>
public interface IUIDispatcher
{
    /// <summary>Queues the action to run on the UI thread.</summary>
    void BeginInvoke(Action action);

    /// <summary>Queues the action at background priority; by default the same as <see cref="BeginInvoke"/>.</summary>
    void BeginInvokeBackground(Action action)
    {
        // Implementations without a separate background queue keep ordinary UI-thread ordering.
        BeginInvoke(action);
    }
}
