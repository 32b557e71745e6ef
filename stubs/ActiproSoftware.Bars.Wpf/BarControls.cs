// Stand-in for ActiproSoftware.Bars.Wpf (ActiproSoftware.Windows.Controls.Bars): the toolbar controls
// the project builds, each derived from the nearest WPF control, with the key, label, images and
// sizing settings the project gives them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Bars;

/// <summary>Which of its size variants a control takes in a toolbar.</summary>
public enum ItemVariantBehavior
{
    AlwaysLarge,
    SmallIconsOnly,
}

/// <summary>The dependency properties the bar controls share (each control adds itself as an owner).</summary>
internal static class BarControl
{
    public static readonly DependencyProperty KeyProperty = DependencyProperty.RegisterAttached(
        "Key", typeof(string), typeof(BarControl), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty LabelProperty = DependencyProperty.RegisterAttached(
        "Label", typeof(string), typeof(BarControl), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty SmallImageSourceProperty = DependencyProperty.RegisterAttached(
        "SmallImageSource", typeof(ImageSource), typeof(BarControl), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty LargeImageSourceProperty = DependencyProperty.RegisterAttached(
        "LargeImageSource", typeof(ImageSource), typeof(BarControl), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ToolBarItemVariantBehaviorProperty = DependencyProperty.RegisterAttached(
        "ToolBarItemVariantBehavior", typeof(ItemVariantBehavior), typeof(BarControl),
        new FrameworkPropertyMetadata(ItemVariantBehavior.AlwaysLarge));

    public static readonly DependencyProperty RequestedWidthProperty = DependencyProperty.RegisterAttached(
        "RequestedWidth", typeof(double), typeof(BarControl), new FrameworkPropertyMetadata(double.NaN));

    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.RegisterAttached(
        "PlaceholderText", typeof(string), typeof(BarControl), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached(
        "CornerRadius", typeof(CornerRadius), typeof(BarControl), new FrameworkPropertyMetadata(default(CornerRadius)));
}

/// <summary>A button for a ribbon or toolbar.</summary>
public class BarButton : Button
{
    public static readonly DependencyProperty KeyProperty = BarControl.KeyProperty.AddOwner(typeof(BarButton));
    public static readonly DependencyProperty LabelProperty = BarControl.LabelProperty.AddOwner(typeof(BarButton));
    public static readonly DependencyProperty SmallImageSourceProperty = BarControl.SmallImageSourceProperty.AddOwner(typeof(BarButton));
    public static readonly DependencyProperty LargeImageSourceProperty = BarControl.LargeImageSourceProperty.AddOwner(typeof(BarButton));
    public static readonly DependencyProperty ToolBarItemVariantBehaviorProperty = BarControl.ToolBarItemVariantBehaviorProperty.AddOwner(typeof(BarButton));

    public string? Key { get => (string?)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
    /// <summary>
    /// In this stub Label is only stored: BarButton keeps WPF's Button template, which shows
    /// Content, so a label set without Content does not appear, whereas Actipro's BarButton shows
    /// its label on the button.
    /// </summary>
    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public ImageSource? SmallImageSource { get => (ImageSource?)GetValue(SmallImageSourceProperty); set => SetValue(SmallImageSourceProperty, value); }
    public ImageSource? LargeImageSource { get => (ImageSource?)GetValue(LargeImageSourceProperty); set => SetValue(LargeImageSourceProperty, value); }
    /// <summary>
    /// Only stored here; nothing in this stub reads it to choose a size or an image, while
    /// Actipro's toolbars size the control by it.
    /// </summary>
    public ItemVariantBehavior ToolBarItemVariantBehavior
    {
        get => (ItemVariantBehavior)GetValue(ToolBarItemVariantBehaviorProperty);
        set => SetValue(ToolBarItemVariantBehaviorProperty, value);
    }
}

/// <summary>A toggle button for a ribbon or toolbar.</summary>
public class BarToggleButton : ToggleButton
{
    public static readonly DependencyProperty KeyProperty = BarControl.KeyProperty.AddOwner(typeof(BarToggleButton));
    public static readonly DependencyProperty LabelProperty = BarControl.LabelProperty.AddOwner(typeof(BarToggleButton));
    public static readonly DependencyProperty SmallImageSourceProperty = BarControl.SmallImageSourceProperty.AddOwner(typeof(BarToggleButton));
    public static readonly DependencyProperty LargeImageSourceProperty = BarControl.LargeImageSourceProperty.AddOwner(typeof(BarToggleButton));
    public static readonly DependencyProperty ToolBarItemVariantBehaviorProperty = BarControl.ToolBarItemVariantBehaviorProperty.AddOwner(typeof(BarToggleButton));

    public string? Key { get => (string?)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
    /// <summary>
    /// As with BarButton, this label is not drawn in this stub; only Content shows on the WPF
    /// toggle button.
    /// </summary>
    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public ImageSource? SmallImageSource { get => (ImageSource?)GetValue(SmallImageSourceProperty); set => SetValue(SmallImageSourceProperty, value); }
    public ImageSource? LargeImageSource { get => (ImageSource?)GetValue(LargeImageSourceProperty); set => SetValue(LargeImageSourceProperty, value); }
    public ItemVariantBehavior ToolBarItemVariantBehavior
    {
        get => (ItemVariantBehavior)GetValue(ToolBarItemVariantBehaviorProperty);
        set => SetValue(ToolBarItemVariantBehaviorProperty, value);
    }
}

/// <summary>A combo box for a ribbon or toolbar.</summary>
public class BarComboBox : ComboBox
{
    public static readonly DependencyProperty KeyProperty = BarControl.KeyProperty.AddOwner(typeof(BarComboBox));
    public static readonly DependencyProperty LabelProperty = BarControl.LabelProperty.AddOwner(typeof(BarComboBox));
    public static readonly DependencyProperty ToolBarItemVariantBehaviorProperty = BarControl.ToolBarItemVariantBehaviorProperty.AddOwner(typeof(BarComboBox));
    /// <summary>
    /// Nothing in this stub copies RequestedWidth to Width, so the combo box keeps WPF's own sizing
    /// whatever width is asked for, unlike Actipro, which applies it.
    /// </summary>
    public static readonly DependencyProperty RequestedWidthProperty = BarControl.RequestedWidthProperty.AddOwner(typeof(BarComboBox));
    public static readonly DependencyProperty CornerRadiusProperty = BarControl.CornerRadiusProperty.AddOwner(typeof(BarComboBox));

    public string? Key { get => (string?)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
    public ItemVariantBehavior ToolBarItemVariantBehavior
    {
        get => (ItemVariantBehavior)GetValue(ToolBarItemVariantBehaviorProperty);
        set => SetValue(ToolBarItemVariantBehaviorProperty, value);
    }

    /// <summary>The width asked for, in pixels (NaN: the control's own).</summary>
    public double RequestedWidth { get => (double)GetValue(RequestedWidthProperty); set => SetValue(RequestedWidthProperty, value); }

    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
}

/// <summary>A text box for a ribbon or toolbar.</summary>
public class BarTextBox : TextBox
{
    public static readonly DependencyProperty KeyProperty = BarControl.KeyProperty.AddOwner(typeof(BarTextBox));
    public static readonly DependencyProperty LabelProperty = BarControl.LabelProperty.AddOwner(typeof(BarTextBox));
    /// <summary>
    /// No template in this stub draws PlaceholderText, so an empty box shows nothing, unlike
    /// Actipro's BarTextBox, which shows this text.
    /// </summary>
    public static readonly DependencyProperty PlaceholderTextProperty = BarControl.PlaceholderTextProperty.AddOwner(typeof(BarTextBox));
    public static readonly DependencyProperty RequestedWidthProperty = BarControl.RequestedWidthProperty.AddOwner(typeof(BarTextBox));

    public string? Key { get => (string?)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

    /// <summary>The text shown while the box is empty.</summary>
    public string? PlaceholderText { get => (string?)GetValue(PlaceholderTextProperty); set => SetValue(PlaceholderTextProperty, value); }

    /// <summary>The width asked for, in pixels (NaN: the control's own).</summary>
    public double RequestedWidth { get => (double)GetValue(RequestedWidthProperty); set => SetValue(RequestedWidthProperty, value); }
}

/// <summary>A separator between toolbar or ribbon controls.</summary>
public class BarSeparator : Separator
{
}

/// <summary>A toolbar that stands on its own rather than in a ribbon.</summary>
public class StandaloneToolBar : ToolBar
{
}
