// Stand-in for ActiproSoftware.Shared.Wpf (ActiproSoftware.Windows.Controls): the shared controls and
// the Side enumeration the project uses, derived from the nearest WPF controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ActiproSoftware.Windows.Controls;

/// <summary>A side of a rectangle, as docking and tab placement name it.</summary>
public enum Side
{
    Left,
    Top,
    Right,
    Bottom,
}

/// <summary>A ring-shaped progress bar.</summary>
public class CircularProgressBar : RangeBase
{
    public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register(
        nameof(IsIndeterminate), typeof(bool), typeof(CircularProgressBar), new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty IsProgressTextAllowedProperty = DependencyProperty.Register(
        nameof(IsProgressTextAllowed), typeof(bool), typeof(CircularProgressBar), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty LineThicknessProperty = DependencyProperty.Register(
        nameof(LineThickness), typeof(double), typeof(CircularProgressBar),
        new FrameworkPropertyMetadata(4d, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>Whether the ring spins without showing a value.</summary>
    public bool IsIndeterminate { get => (bool)GetValue(IsIndeterminateProperty); set => SetValue(IsIndeterminateProperty, value); }

    /// <summary>Whether the value may be shown as text inside the ring.</summary>
    public bool IsProgressTextAllowed { get => (bool)GetValue(IsProgressTextAllowedProperty); set => SetValue(IsProgressTextAllowedProperty, value); }

    /// <summary>The thickness of the ring's line.</summary>
    public double LineThickness { get => (double)GetValue(LineThicknessProperty); set => SetValue(LineThicknessProperty, value); }
}

/// <summary>An expander that animates opening and closing.</summary>
public class AnimatedExpander : Expander
{
}
