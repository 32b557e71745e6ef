using System.Diagnostics.CodeAnalysis;

namespace Mimebex.XllExpress.Extensibility.Ribbon;

/// <summary>
/// Represents a button registered on a pane tool bar.
/// </summary>
public abstract record PaneToolBarItem
{
    /// <summary>
    /// The tool bar item key.
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    /// The automation id.
    /// </summary>
    public string? AutomationId { get; init; }

    /// <summary>
    /// Binding path to a boolean property exposed by the view-model. When set, the
    /// ribbon host binds the button's <c>Visibility</c> (bool → <see cref="System.Windows.Visibility"/>
    /// via the framework's built-in converter) so the button appears or disappears
    /// as the property flips. Use for action buttons that only make sense in specific
    /// modes (e.g. a "Delete" button only visible while in selection mode).
    /// </summary>
    public string? IsVisiblePath { get; init; }
}
