
namespace Mimebex.XllExpress.Extensibility.Messages;

/// <summary>
/// Router message raised by Task Pane action handlers so that other subscribers react to
/// host-driven opens and closes.
/// </summary>
/// <param name="TaskPaneId">The identifier of the Task Pane being acted upon.</param>
/// <param name="Action">The action that was performed.</param>
public sealed record TaskPaneActionMessage(string TaskPaneId, TaskPaneAction Action);
