using System.Windows.Media;

namespace Mimebex.XllExpress.Extensibility.Ribbon;

/// <summary>
/// A pane tool bar item with a caption: label, tooltip (the label when null) and icon. With
/// <see cref="IsLabelVisible"/> the label shows beside the icon; otherwise only the small icon.
/// </summary>
public abstract record PaneToolBarCommandItem : PaneToolBarItem
{
    public string? Label { get; init; }

    public string? ToolTip { get; init; }

    public ImageSource? Icon { get; init; }

    public bool IsLabelVisible { get; init; }
}

/// <summary>A button bound to the view-model command at <see cref="CommandPath"/>.</summary>
public sealed record PaneToolBarButton(string CommandPath) : PaneToolBarCommandItem;

/// <summary>
/// A toggle whose checked state is bound to the boolean at <see cref="IsCheckedPath"/>. With a
/// <see cref="CommandPath"/> the command changes the state and the toggle only mirrors it.
/// </summary>
public sealed record PaneToolBarToggle(string IsCheckedPath) : PaneToolBarCommandItem
{
    public string? CommandPath { get; init; }
}

/// <summary>A drop-down list bound to <see cref="ItemsSourcePath"/>, its choice to <see cref="SelectedItemPath"/>.</summary>
public sealed record PaneToolBarComboBox(string ItemsSourcePath, string SelectedItemPath) : PaneToolBarCommandItem
{
    /// <summary>Width of the box; null keeps the control's own width.</summary>
    public double? RequestedWidth { get; init; }
}

/// <summary>A search box whose text is bound two-way to <see cref="TextPath"/>.</summary>
public sealed record PaneToolBarSearchBox(string TextPath) : PaneToolBarItem
{
    /// <summary>Shown while the box is empty; null or empty keeps the control's default.</summary>
    public string? PlaceholderText { get; init; }

    public double MinWidth { get; init; } = 120;
}

/// <summary>A line between groups of items.</summary>
public sealed record PaneToolBarSeparator : PaneToolBarItem;

/// <summary>Splits the bar: items after the first spacer are placed at the right edge.</summary>
public sealed record PaneToolBarSpacer : PaneToolBarItem;
