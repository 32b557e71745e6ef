// Stand-in for ActiproSoftware.Bars.Wpf (ActiproSoftware.Windows.Controls.Bars): the ribbon, its tabs
// and groups, derived from WPF's ItemsControl, with the settings the project gives them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows.Themes;

namespace ActiproSoftware.Windows.Controls.Bars;

/// <summary>How a ribbon lays out its groups.</summary>
public enum RibbonLayoutMode
{
    /// <summary>
    /// This stub defines only the classic layout, while Actipro's ribbon also offers a simplified
    /// one.
    /// </summary>
    Classic,
}

/// <summary>Where a ribbon shows its quick-access toolbar.</summary>
public enum RibbonQuickAccessToolBarMode
{
    Hidden,
}

/// <summary>A ribbon: its items are <see cref="RibbonTabItem"/>s.</summary>
public class Ribbon : ItemsControl
{
    /// <summary>
    /// LayoutMode and the settings below are only stored here. As a plain ItemsControl, this ribbon
    /// stacks every tab with all its groups at once, with no tab row, application button or
    /// minimizing, while Actipro's ribbon shows one selected tab.
    /// </summary>
    public static readonly DependencyProperty LayoutModeProperty = DependencyProperty.Register(
        nameof(LayoutMode), typeof(RibbonLayoutMode), typeof(Ribbon), new FrameworkPropertyMetadata(RibbonLayoutMode.Classic));

    public static readonly DependencyProperty UserInterfaceDensityProperty = DependencyProperty.Register(
        nameof(UserInterfaceDensity), typeof(UserInterfaceDensity), typeof(Ribbon), new FrameworkPropertyMetadata(UserInterfaceDensity.Normal));

    public static readonly DependencyProperty IsApplicationButtonVisibleProperty = DependencyProperty.Register(
        nameof(IsApplicationButtonVisible), typeof(bool), typeof(Ribbon), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty IsOptionsButtonVisibleProperty = DependencyProperty.Register(
        nameof(IsOptionsButtonVisible), typeof(bool), typeof(Ribbon), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty QuickAccessToolBarModeProperty = DependencyProperty.Register(
        nameof(QuickAccessToolBarMode), typeof(RibbonQuickAccessToolBarMode), typeof(Ribbon),
        new FrameworkPropertyMetadata(RibbonQuickAccessToolBarMode.Hidden));

    public static readonly DependencyProperty CanChangeLayoutModeProperty = DependencyProperty.Register(
        nameof(CanChangeLayoutMode), typeof(bool), typeof(Ribbon), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty IsMinimizableProperty = DependencyProperty.Register(
        nameof(IsMinimizable), typeof(bool), typeof(Ribbon), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty IsCollapsibleProperty = DependencyProperty.Register(
        nameof(IsCollapsible), typeof(bool), typeof(Ribbon), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
        nameof(CornerRadius), typeof(CornerRadius), typeof(Ribbon), new FrameworkPropertyMetadata(default(CornerRadius)));

    /// <summary>
    /// Nothing in this stub displays this content.
    /// </summary>
    public static readonly DependencyProperty TabRowToolBarContentProperty = DependencyProperty.Register(
        nameof(TabRowToolBarContent), typeof(object), typeof(Ribbon), new FrameworkPropertyMetadata(null));

    public RibbonLayoutMode LayoutMode { get => (RibbonLayoutMode)GetValue(LayoutModeProperty); set => SetValue(LayoutModeProperty, value); }

    public UserInterfaceDensity UserInterfaceDensity { get => (UserInterfaceDensity)GetValue(UserInterfaceDensityProperty); set => SetValue(UserInterfaceDensityProperty, value); }

    public bool IsApplicationButtonVisible { get => (bool)GetValue(IsApplicationButtonVisibleProperty); set => SetValue(IsApplicationButtonVisibleProperty, value); }

    public bool IsOptionsButtonVisible { get => (bool)GetValue(IsOptionsButtonVisibleProperty); set => SetValue(IsOptionsButtonVisibleProperty, value); }

    public RibbonQuickAccessToolBarMode QuickAccessToolBarMode
    {
        get => (RibbonQuickAccessToolBarMode)GetValue(QuickAccessToolBarModeProperty);
        set => SetValue(QuickAccessToolBarModeProperty, value);
    }

    public bool CanChangeLayoutMode { get => (bool)GetValue(CanChangeLayoutModeProperty); set => SetValue(CanChangeLayoutModeProperty, value); }

    public bool IsMinimizable { get => (bool)GetValue(IsMinimizableProperty); set => SetValue(IsMinimizableProperty, value); }

    public bool IsCollapsible { get => (bool)GetValue(IsCollapsibleProperty); set => SetValue(IsCollapsibleProperty, value); }

    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

    /// <summary>Content shown at the right end of the tab row.</summary>
    public object? TabRowToolBarContent { get => GetValue(TabRowToolBarContentProperty); set => SetValue(TabRowToolBarContentProperty, value); }
}

/// <summary>A ribbon tab: its items are <see cref="RibbonGroup"/>s.</summary>
public class RibbonTabItem : ItemsControl
{
    public static readonly DependencyProperty KeyProperty = BarControl.KeyProperty.AddOwner(typeof(RibbonTabItem));
    public static readonly DependencyProperty LabelProperty = BarControl.LabelProperty.AddOwner(typeof(RibbonTabItem));

    public string? Key { get => (string?)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
    /// <summary>
    /// Only stored here: no tab header shows this label in the stub, unlike Actipro's ribbon tabs.
    /// </summary>
    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
}

/// <summary>A group of controls on a ribbon tab.</summary>
public class RibbonGroup : ItemsControl
{
    public static readonly DependencyProperty KeyProperty = BarControl.KeyProperty.AddOwner(typeof(RibbonGroup));
    public static readonly DependencyProperty LabelProperty = BarControl.LabelProperty.AddOwner(typeof(RibbonGroup));

    /// <summary>
    /// This stub draws no line with this brush.
    /// </summary>
    public static readonly DependencyProperty SeparatorBrushProperty = DependencyProperty.Register(
        nameof(SeparatorBrush), typeof(Brush), typeof(RibbonGroup), new FrameworkPropertyMetadata(null));

    public string? Key { get => (string?)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
    public string? Label { get => (string?)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

    /// <summary>The brush of the line drawn after the group.</summary>
    public Brush? SeparatorBrush { get => (Brush?)GetValue(SeparatorBrushProperty); set => SetValue(SeparatorBrushProperty, value); }
}
