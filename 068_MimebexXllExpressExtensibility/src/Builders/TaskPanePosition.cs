namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Docking position of a task pane.
/// </summary>
public enum TaskPanePosition
{
    /// <summary>
    /// Docked on the left.
    /// </summary>
    Left,

    /// <summary>
    /// Docked on the right.
    /// </summary>
    Right,

    /// <summary>
    /// Docked at the top.
    /// </summary>
    Top,

    /// <summary>
    /// Docked at the bottom.
    /// </summary>
    Bottom
}
