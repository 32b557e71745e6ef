// Stand-in for ActiproSoftware.Docking.Wpf (ActiproSoftware.Windows.Controls.Docking): a dock site that
// keeps its tool windows, and tool windows that dock, auto-hide and attach to one another. It tracks
// the windows and their states; it draws no docking layout.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking;

/// <summary>Where a docking window is.</summary>
public enum DockingWindowState
{
    Docked,
    AutoHide,
}

/// <summary>How a tab strip holding a single tab is laid out.</summary>
public enum SingleTabLayoutBehavior
{
    Show,
}

/// <summary>The root of a docking layout: it owns the tool windows.</summary>
public class DockSite : Control
{
    public static readonly DependencyProperty CanToolWindowsCloseProperty = DependencyProperty.Register(
        nameof(CanToolWindowsClose), typeof(bool), typeof(DockSite), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty ToolWindowsHaveTitleBarsProperty = DependencyProperty.Register(
        nameof(ToolWindowsHaveTitleBars), typeof(bool), typeof(DockSite), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty ToolWindowsHaveTabImagesProperty = DependencyProperty.Register(
        nameof(ToolWindowsHaveTabImages), typeof(bool), typeof(DockSite), new FrameworkPropertyMetadata(true));

    public static readonly DependencyProperty ToolWindowsSingleTabLayoutBehaviorProperty = DependencyProperty.Register(
        nameof(ToolWindowsSingleTabLayoutBehavior), typeof(SingleTabLayoutBehavior), typeof(DockSite),
        new FrameworkPropertyMetadata(SingleTabLayoutBehavior.Show));

    public static readonly DependencyProperty ToolWindowTabItemContainerStyleProperty = DependencyProperty.Register(
        nameof(ToolWindowTabItemContainerStyle), typeof(Style), typeof(DockSite), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ToolWindowsTabStripPlacementProperty = DependencyProperty.Register(
        nameof(ToolWindowsTabStripPlacement), typeof(Side), typeof(DockSite), new FrameworkPropertyMetadata(Side.Bottom));

    public static readonly DependencyProperty AreNewTabsInsertedBeforeExistingTabsProperty = DependencyProperty.Register(
        nameof(AreNewTabsInsertedBeforeExistingTabs), typeof(bool), typeof(DockSite), new FrameworkPropertyMetadata(false));

    private readonly ObservableCollection<ToolWindow> _toolWindows = [];

    public DockSite() => ToolWindows = new ReadOnlyObservableCollection<ToolWindow>(_toolWindows);

    /// <summary>Whether tool windows show a close button.</summary>
    public bool CanToolWindowsClose { get => (bool)GetValue(CanToolWindowsCloseProperty); set => SetValue(CanToolWindowsCloseProperty, value); }

    /// <summary>Whether tool windows show a title bar.</summary>
    public bool ToolWindowsHaveTitleBars { get => (bool)GetValue(ToolWindowsHaveTitleBarsProperty); set => SetValue(ToolWindowsHaveTitleBarsProperty, value); }

    /// <summary>Whether tool window tabs show their images.</summary>
    public bool ToolWindowsHaveTabImages { get => (bool)GetValue(ToolWindowsHaveTabImagesProperty); set => SetValue(ToolWindowsHaveTabImagesProperty, value); }

    /// <summary>How a tool window tab strip with one tab is laid out.</summary>
    public SingleTabLayoutBehavior ToolWindowsSingleTabLayoutBehavior
    {
        get => (SingleTabLayoutBehavior)GetValue(ToolWindowsSingleTabLayoutBehaviorProperty);
        set => SetValue(ToolWindowsSingleTabLayoutBehaviorProperty, value);
    }

    /// <summary>The style of the tool windows' tabs.</summary>
    public Style? ToolWindowTabItemContainerStyle
    {
        get => (Style?)GetValue(ToolWindowTabItemContainerStyleProperty);
        set => SetValue(ToolWindowTabItemContainerStyleProperty, value);
    }

    /// <summary>The side the tool windows' tab strip is on.</summary>
    public Side ToolWindowsTabStripPlacement
    {
        get => (Side)GetValue(ToolWindowsTabStripPlacementProperty);
        set => SetValue(ToolWindowsTabStripPlacementProperty, value);
    }

    /// <summary>Whether a new tab goes before the tabs already in its group, rather than after them.</summary>
    public bool AreNewTabsInsertedBeforeExistingTabs
    {
        get => (bool)GetValue(AreNewTabsInsertedBeforeExistingTabsProperty);
        set => SetValue(AreNewTabsInsertedBeforeExistingTabsProperty, value);
    }

    /// <summary>The tool windows docked or auto-hidden in this site, in the order they joined.</summary>
    public ReadOnlyObservableCollection<ToolWindow> ToolWindows { get; }

    internal void Register(ToolWindow window)
    {
        if (_toolWindows.Contains(window)) return;
        if (AreNewTabsInsertedBeforeExistingTabs) _toolWindows.Insert(0, window);
        else _toolWindows.Add(window);
    }
}

/// <summary>A window that takes part in a docking layout.</summary>
public abstract class DockingWindow : ContentControl
{
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
        nameof(Title), typeof(string), typeof(DockingWindow), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
        nameof(ImageSource), typeof(ImageSource), typeof(DockingWindow), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty TabToolTipProperty = DependencyProperty.Register(
        nameof(TabToolTip), typeof(object), typeof(DockingWindow), new FrameworkPropertyMetadata(null));

    protected DockingWindow(DockSite dockSite) => DockSite = dockSite;

    /// <summary>The dock site the window belongs to.</summary>
    internal DockSite DockSite { get; }

    /// <summary>The id the layout is saved under.</summary>
    public string? SerializationId { get; set; }

    /// <summary>The window's title.</summary>
    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    /// <summary>The image on the window's tab.</summary>
    public ImageSource? ImageSource { get => (ImageSource?)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

    /// <summary>The tool tip of the window's tab.</summary>
    public object? TabToolTip { get => GetValue(TabToolTipProperty); set => SetValue(TabToolTipProperty, value); }

    public bool CanFloat { get; set; } = true;
    public bool CanClose { get; set; } = true;
    public bool CanAutoHide { get; set; } = true;
    public bool CanDragTab { get; set; } = true;
    public bool CanAttach { get; set; } = true;
    public bool HasTitleBar { get; set; } = true;

    /// <summary>The size the window's container takes when docked.</summary>
    public Size ContainerDockedSize { get; set; }

    /// <summary>Where the window is.</summary>
    public DockingWindowState State { get; private set; } = DockingWindowState.Docked;

    /// <summary>The side the window was last docked or auto-hidden on.</summary>
    internal Side Side { get; private set; } = Side.Left;

    /// <summary>Brings the window to the front of its group, giving it the focus when asked.</summary>
    public void Activate(bool focus)
    {
        DockSite.Register((ToolWindow)this);
        if (focus) Focus();
    }

    /// <summary>Docks the window again where it was last docked.</summary>
    public void Dock()
    {
        DockSite.Register((ToolWindow)this);
        State = DockingWindowState.Docked;
    }

    /// <summary>Docks the window on a side of the dock site.</summary>
    public void Dock(DockSite dockSite, Side side)
    {
        Side = side;
        Dock();
    }

    /// <summary>Auto-hides the window on a side of the dock site.</summary>
    public void AutoHide(Side side)
    {
        DockSite.Register((ToolWindow)this);
        Side = side;
        State = DockingWindowState.AutoHide;
    }

    /// <summary>Puts the window in the same tab group as another window.</summary>
    public void Attach(DockingWindow target)
    {
        if (!CanAttach) throw new InvalidOperationException("This window cannot be attached.");
        DockSite.Register((ToolWindow)this);
        Side = target.Side;
        State = target.State;
    }
}

/// <summary>A tool window.</summary>
public class ToolWindow : DockingWindow
{
    public ToolWindow(DockSite dockSite) : base(dockSite)
    {
    }

    /// <summary>A tool window with its name (also its serialization id), title, tab image and content.</summary>
    public ToolWindow(DockSite dockSite, string name, string title, ImageSource? imageSource, object? content) : base(dockSite)
    {
        Name = name;
        SerializationId = name;
        Title = title;
        ImageSource = imageSource;
        Content = content;
    }
}
