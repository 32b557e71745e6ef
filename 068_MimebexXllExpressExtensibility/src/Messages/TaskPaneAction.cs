namespace Mimebex.XllExpress.Extensibility.Messages;

/// <summary>
/// Represents an action to be performed on a TaskPane.
/// </summary>
public enum TaskPaneAction
{
    /// <summary>
    /// Show the TaskPane.
    /// </summary>
    Show,

    /// <summary>
    /// Hide the TaskPane.
    /// </summary>
    Hide,

    /// <summary>
    /// Toggle the TaskPane visibility.
    /// </summary>
    Toggle,

    /// <summary>
    /// Close the TaskPane.
    /// </summary>
    Close
}
