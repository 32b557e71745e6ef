using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls;
using ActiproSoftware.Windows.Controls.Bars;
using ActiproSoftware.Windows.Controls.Docking;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Ribbon;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System.Runtime.Loader;

namespace Mimebex.XllExpress.TaskPane;

public partial class DockSitePaneContent : UserControl
{
    private readonly Dictionary<string, Side> _toolSides = new();
    private readonly Dictionary<ToolViewModelBase, FrameworkElement> _toolViews = new();
    private readonly Dictionary<string, ToolWindow> _toolWindows = new();
    private readonly Dictionary<string, ContentControl> _toolShells = new();
    private readonly Dictionary<string, FrameworkElement> _toolHosts = new();
    private List<ToolViewModelBase>? _toolViewModels;
    private readonly List<FrameworkElement> _classicToolViews = new();
    private readonly Dictionary<string, DockingToolDescriptor> _groupedToolsById = new();
    private readonly List<string> _groupedToolOrder = new();
    private readonly HashSet<string> _failedTools = new(StringComparer.Ordinal);
    private bool _contentDisposed;
    private IServiceProvider? _groupedServiceProvider;
    private bool _railBuilt;
    private string? _pendingToolId;

    public ICommand PinAllCommand { get; }

    public ICommand AutoHideAllCommand { get; }

    public ICommand ResetLayoutCommand { get; }

    public DockSitePaneContent()
    {
        PinAllCommand = new RelayCommand(PinAll);
        AutoHideAllCommand = new RelayCommand(AutoHideAll);
        // Reset Layout runs the same action as Pin All, re-docking every auto-hidden window.
        ResetLayoutCommand = new RelayCommand(PinAll);
        InitializeComponent();
    }

    /// <summary>
    /// Logger used by tool VM disposal. Set by DockSitePaneHost before tool view creation.
    /// </summary>
    internal ILogger? Logger { get; set; } = null;

    // ─── Single pane ─────────────────────────────────────────────────────────────
    public void Configure(IReadOnlyList<DockingToolDescriptor> tools, IServiceProvider sp)
    {
        PopulateClassicToolbar();
        ScheduleBuild(tools, sp);
    }

    // ─── GROUPED pane (one ToolGroup rail, one visible tool) ─────────────────────
    /// <summary>Grouped mode: tools come from a single shared-rail pane group. Exactly one tool's
    /// panel is visible at a time; the rail on <paramref name="railSide"/> selects it (VS-code-style).
    /// Tools without a ViewModel (no factory) are not supported in grouped mode.</summary>
    public void ConfigureGrouped(IReadOnlyList<DockingToolDescriptor> tools, IServiceProvider sp,
        string? initialToolId = null, Side railSide = Side.Right)
    {
        // _toolViewModels is assigned below, so a second grouped call throws here; the classic
        // Configure path never sets it.
        if (_toolViewModels is not null)
            throw new InvalidOperationException($"A grouped pane's content is configured once.");

        // The grouped pane is a small activity bar: no close buttons, title bars or tab images.
        DockSite.CanToolWindowsClose = false;
        DockSite.ToolWindowsHaveTitleBars = false;
        DockSite.ToolWindowsHaveTabImages = false;
        DockSite.ToolWindowsSingleTabLayoutBehavior = SingleTabLayoutBehavior.Show;
        DockSite.ToolWindowTabItemContainerStyle = (Style)Resources["PaneRailTabStyle"];
        DockSite.Padding = new Thickness(0);
        SetRailSide(railSide);

        _toolViewModels = new List<ToolViewModelBase>();
        _groupedServiceProvider = sp;
        ShowToolRow(null);

        foreach (var d in tools)
        {
            // Checked up front so the later `ViewModelFactory!` dereference in EnsureToolBuilt
            // cannot see null.
            if (d.ViewModelFactory is null)
                throw new InvalidOperationException(
                    $"Grouped tool '{d.ToolId}' has no ViewModelFactory. Grouped mode requires a ToolViewModelBase-derived VM.");
            // Descriptors are looked up by id, but the rail is built in _groupedToolOrder, which
            // keeps the descriptor order.
            _groupedToolsById[d.ToolId] = d;
            _groupedToolOrder.Add(d.ToolId);
        }

        // The initial tool is used only if it is a registered id, and otherwise falls back to the
        // first tool. For example, initial "x" with tools [a, b] starts on "a". An empty list
        // activates nothing.
        _pendingToolId = tools.Count == 0
            ? null
            : (initialToolId is not null && _groupedToolsById.ContainsKey(initialToolId)
                ? initialToolId
                : tools[0].ToolId);

        // Windows are created only once the DockSite has loaded. Until then ActivateTool just
        // records the pending id.
        WhenDockSiteLoaded(BuildRail);
    }

    /// <summary>Changes the side of the tool-tab rail (VS-code-style vertical activity bar).</summary>
    public void SetRailSide(Side side) => DockSite.ToolWindowsTabStripPlacement = side;

    /// <summary>Creates (once) the ViewModel and View for a grouped tool and wraps them in a
    /// host with the tool's ribbon strip. Idempotent.
    /// Returns null if the pane is not in grouped mode or the tool id is unknown; VM factory
    /// exceptions and ViewModelBase non-conformance propagate to the caller.</summary>
    private ToolViewModelBase? EnsureToolBuilt(string toolId)
    {
        // Null means the pane is not in grouped mode or the id is unknown. Factory and view
        // failures propagate instead.
        if (_toolViewModels is null || _groupedServiceProvider is null) return null;
        var existing = _toolViewModels.FirstOrDefault(v => v.SerializationId == toolId);
        if (existing is not null) return existing;
        if (!_groupedToolsById.TryGetValue(toolId, out var tool)) return null;

        ToolViewModelBase vm;
        FrameworkElement view;
        // Build the ViewModel and View with this assembly as the contextual reflection context.
        using (AssemblyLoadContext.EnterContextualReflection(GetType().Assembly))
        {
            object? constructed = tool.ViewModelFactory!(_groupedServiceProvider);
            // Nothing else references a non-conforming object, so it is disposed here before
            // throwing.
            if (constructed is not ToolViewModelBase toolVm)
            {
                TaskPaneContentDisposal.DisposeQuietly(constructed as IDisposable, Logger, toolId);
                throw new InvalidOperationException(
                    $"Grouped tool '{tool.ToolId}' ViewModel does not derive from ToolViewModelBase. " +
                    "Inherit from ToolViewModelBase (or SearchableToolViewModelBase<T>) to host in a grouped pane.");
            }
            vm = toolVm;
            // The id is stamped on the VM because the lookup above and ShowTool match VMs by
            // SerializationId.
            vm.SerializationId = tool.ToolId;
            vm.Title = tool.Title;
            try
            {
                view = tool.ViewFactory!();
            }
            catch
            {
                // The VM is already built at this point, so a view factory failure must release
                // it.
                TaskPaneContentDisposal.DisposeQuietly(vm as IDisposable, Logger, toolId);
                throw;
            }
            view.DataContext = vm;
        }
        FrameworkElement host;
        try
        {
            host = ComposeToolHost(tool, vm, view);
        }
        catch
        {
            // The DataContext is detached before the VM is disposed so the view does not keep the
            // disposed VM bound.
            view.DataContext = null;
            TaskPaneContentDisposal.DisposeQuietly(vm as IDisposable, Logger, toolId);
            throw;
        }
        // The caches are written only after every step has succeeded, so a failed build leaves
        // nothing registered and the next call retries from scratch.
        _toolViews[vm] = view;
        _toolHosts[toolId] = host;
        _toolViewModels.Add(vm);
        // If the rail already exists, its shell shows the host now. Otherwise BuildRailWindows
        // picks the host up from _toolHosts.
        if (_toolShells.TryGetValue(toolId, out var shell))
            shell.Content = _toolHosts[toolId];
        return vm;
    }

    private static FrameworkElement ComposeToolHost(DockingToolDescriptor tool, ToolViewModelBase viewModel,
        FrameworkElement view)
    {
        var ribbon = PaneToolBarFactory.CreateRibbon(tool.ToolId, tool.Title, tool.ToolBar, viewModel, "Status");
        var host = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(ribbon, Dock.Top);
        host.Children.Add(ribbon);
        host.Children.Add(view);
        return host;
    }

    /// <summary>Called by DockSitePaneHost.ActivateTool when the VSTO ribbon button fires.</summary>
    public void ActivateToolById(string toolId) => ActivateTool(toolId);

    /// <summary>Returns the actual View FrameworkElement for a grouped tool's ToolViewModelBase,
    /// building it on demand via ViewFactory. Returns null for unknown tools.</summary>
    public FrameworkElement? TryGetToolView(string toolId)
    {
        if (string.IsNullOrEmpty(toolId)) return null;
        if (_toolViewModels is null) return null;
        var vm = EnsureToolBuilt(toolId);
        if (vm is null) return null;
        return _toolViews.TryGetValue(vm, out var view) ? view : null;
    }

    /// <summary>Tool ids that are currently visible, with the active tool first.</summary>
    public IReadOnlyList<string> GetVisibleToolIds()
    {
        if (_toolViewModels is null) return Array.Empty<string>();
        var activeIds = _toolViewModels.Where(v => v.IsActive && !string.IsNullOrEmpty(v.SerializationId))
            .Select(v => v.SerializationId)
            .ToHashSet(StringComparer.Ordinal);
        // Active ids come first, then the rest in ordinal id order, not registration order. For
        // example, order [b, a, c] with c active gives [c, a, b].
        return _groupedToolOrder.OrderByDescending(id => activeIds.Contains(id))
            .ThenBy(id => id, StringComparer.Ordinal)
            .Where(id => !string.IsNullOrEmpty(id))
            .ToArray();
    }

    /// <summary>Builds the shared-rail tool windows once per pane, then activates the pending tool.
    /// A failure while building the rail is logged and no tool is activated.</summary>
    private void BuildRail()
    {
        if (_railBuilt || _contentDisposed) return;
        try { BuildRailWindows(); }
        catch (Exception ex) { Logger?.LogError(ex, "Grouped pane rail failed to build"); return; }
        // The pending id is cleared before activation so a failed rail build leaves it set but
        // never replays it.
        var initial = _pendingToolId;
        _pendingToolId = null;
        ActivateTool(initial);
    }

    private void BuildRailWindows()
    {
        // This flag is set before any window is created, so a throw partway through still marks
        // the rail built and BuildRail never retries.
        _railBuilt = true;
        DockSite.AreNewTabsInsertedBeforeExistingTabs = false;
        ToolWindow? anchor = null;
        foreach (var id in _groupedToolOrder)
        {
            var d = _groupedToolsById[id];
            // Stable shell — the ToolWindow's single content; holds the tool's host once it is built.
            var shell = new ContentControl { Focusable = false, Tag = id, Content = _toolHosts.GetValueOrDefault(id) };
            // Selecting a rail tab makes its shell visible, and this handler turns that into
            // ShowTool.
            shell.IsVisibleChanged += OnShellVisibleChanged;
            _toolShells[id] = shell;

            var w = new ToolWindow(DockSite)
            {
                SerializationId = d.ToolId,
                Title = d.Title,
                TabToolTip = d.Description ?? d.Title,
                ImageSource = d.Icon ?? PaneRail.Monogram(d.Title),
                Content = shell,
                CanFloat = false,
                CanClose = false,
                CanAutoHide = false,
                CanDragTab = false,
                HasTitleBar = false
            };
            // The first window docks; the others attach to it so all tools share one tab group.
            if (anchor is null)
            {
                w.Dock(DockSite, Side.Left);
                anchor = w;
            }
            else
            {
                w.Attach(anchor);
            }
            // This is cleared only after the window has joined the shared group.
            w.CanAttach = false;
            _toolWindows[id] = w;
        }
    }

    /// <summary>Fires when a tool's shell becomes visible (i.e., the user activated that tool).</summary>
    private void OnShellVisibleChanged(object? sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is true && sender is FrameworkElement shell && shell.Tag is string id)
            ShowTool(id);
    }

    /// <summary>Bring a tool to the front (used by last-pane cascade and initial activation).
    /// Activates the ToolWindow in DockSite, then shows the tool.</summary>
    private void ActivateTool(string? toolId)
    {
        if (toolId is null || _toolViewModels is null || !_groupedToolsById.ContainsKey(toolId))
            return;
        // Before the rail exists, the latest request replaces the pending id and BuildRail
        // activates it.
        if (!_railBuilt) { _pendingToolId = toolId; return; }
        if (!_toolWindows.TryGetValue(toolId, out var w)) return;
        // The hosting ElementHost may not be visible yet — Activate fires shell.IsVisibleChanged
        // (which runs ShowTool) only when actually shown, so invoke it directly too
        w.Activate(false);
        ShowTool(toolId);
    }

    /// <summary>Builds the tool if needed and stamps IsActive/IsSelected on every VM.</summary>
    private void ShowTool(string toolId)
    {
        // After disposal, visibility changes during teardown must not rebuild tools or touch
        // disposed VMs.
        if (_contentDisposed) return;
        // A tool that failed to build once is not built again.
        if (!_failedTools.Contains(toolId))
        {
            // Null means an unknown id or classic mode. Returning skips the stamping so the
            // current active tool stays as is.
            try { if (EnsureToolBuilt(toolId) is null) return; }
            catch (Exception ex)
            {
                _failedTools.Add(toolId);
                Logger?.LogError(ex, "Grouped pane tool {ToolId} failed to build", toolId);
                if (_toolShells.TryGetValue(toolId, out var failedShell))
                    failedShell.Content = new TextBlock { Text = "This tool failed to load. See the log for details.", Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
            }
        }
        // This also runs after a build failure, so the failed tool is marked active and all others
        // inactive.
        foreach (var v in _toolViewModels!)
        {
            var match = v.SerializationId == toolId;
            v.IsActive = match;
            v.IsSelected = match;
        }
    }

    // ─── Common build orchestration ──────────────────────────────────────────────
    private void ScheduleBuild(IReadOnlyList<DockingToolDescriptor> tools, IServiceProvider sp)
    {
        WhenDockSiteLoaded(() => BuildToolWindows(tools, sp));
    }

    private void WhenDockSiteLoaded(Action build)
    {
        if (DockSite.IsLoaded)
        {
            build();
            return;
        }

        void OnLoaded(object s, RoutedEventArgs e)
        {
            // The handler removes itself so a later reload of the DockSite does not build the
            // windows again.
            DockSite.Loaded -= OnLoaded;
            build();
        }

        DockSite.Loaded += OnLoaded;
    }

    private void BuildToolWindows(IReadOnlyList<DockingToolDescriptor> tools, IServiceProvider sp)
    {
        // Kept false during the build so windows are added in descriptor order, then set to true
        // once all are docked.
        DockSite.AreNewTabsInsertedBeforeExistingTabs = false;

        foreach (var t in tools)
        {
            var view = t.ViewFactory();
            // Only views with a factory-made DataContext are tracked, and these are the only ones
            // disposed in DisposeToolViewModels.
            if (t.ViewModelFactory is not null)
            {
                view.DataContext = t.ViewModelFactory(sp);
                _classicToolViews.Add(view);
            }

            var tw = new ToolWindow(DockSite, t.ToolId, t.Title, null, view)
            {
                CanFloat = false,
                CanClose = false
            };

            if (t.DockSize is { } size)
                tw.ContainerDockedSize = size;

            // Any unrecognised DockSide docks on the left.
            var side = t.DockSide switch
            {
                ToolDockSide.Left => Side.Left,
                ToolDockSide.Right => Side.Right,
                ToolDockSide.Top => Side.Top,
                ToolDockSide.Bottom => Side.Bottom,
                _ => Side.Left
            };
            // Keyed by ToolId, which is also the window's Name, so AutoHideAll can send each
            // window back to its own side.
            _toolSides[t.ToolId] = side;

            tw.Dock(DockSite, side);
        }

        DockSite.AreNewTabsInsertedBeforeExistingTabs = true;
    }

    // ─── Single-pane toolbar ─────────────────────────────────────────────────────
    private void PopulateClassicToolbar()
    {
        ShowToolRow(PaneToolBarFactory.CreateToolBar(
            key: "ClassicPane",
            items: new PaneToolBarItem[]
            {
                new PaneToolBarButton("PinAllCommand") { Key = "PinAll", Label = "Pin All", ToolTip = "Restore all auto-hidden tool windows", IsLabelVisible = true },
                new PaneToolBarButton("AutoHideAllCommand") { Key = "AutoHideAll", Label = "Auto-Hide All", ToolTip = "Auto-hide all tool windows", IsLabelVisible = true },
                new PaneToolBarSeparator { Key = "ClassicPaneSep" },
                new PaneToolBarButton("ResetLayoutCommand") { Key = "ResetLayout", Label = "Reset Layout", ToolTip = "Restore all tool windows to their docked positions", IsLabelVisible = true },
            },
            dataContext: this));
    }

    private void ShowToolRow(FrameworkElement? row)
    {
        ToolRow.Content = row;
        ToolRow.Visibility = row is null ? Visibility.Collapsed : Visibility.Visible;
    }

    private void PinAll()
    {
        // The list is snapshotted first because docking changes window state while the loop runs.
        foreach (var tw in DockSite.ToolWindows.ToList())
            if (tw.State == DockingWindowState.AutoHide)
                tw.Dock();
    }

    private void AutoHideAll()
    {
        foreach (var tw in DockSite.ToolWindows.ToList())
            if (tw.State == DockingWindowState.Docked &&
                _toolSides.TryGetValue(tw.Name, out var side))
                tw.AutoHide(side);
    }

    /// <summary>Called by DockSitePaneHost.DisposeContent. Unsubscribes the per-shell
    /// IsVisibleChanged handlers, clears shell/window caches, disposes IDisposable ViewModels,
    /// and releases DataContext.</summary>
    internal void DisposeToolViewModels(ILogger? logger, string paneId)
    {
        if (_contentDisposed) return;
        _contentDisposed = true;

        // The handlers are removed before the caches are cleared so no shell can call ShowTool
        // afterwards.
        foreach (var shell in _toolShells.Values)
            shell.IsVisibleChanged -= OnShellVisibleChanged;
        _toolShells.Clear();
        _toolWindows.Clear();

        if (_toolViewModels is not null)
            foreach (var vm in _toolViewModels)
                TaskPaneContentDisposal.DisposeQuietly(vm as IDisposable, logger, paneId);
        foreach (var view in _toolViews.Values)
            view.DataContext = null;
        _toolViews.Clear();
        _toolHosts.Clear();

        // Classic views hold their VM only as DataContext, so it is released through the view.
        foreach (var view in _classicToolViews)
            TaskPaneContentDisposal.DisposeDataContext(view, logger, paneId);
        _classicToolViews.Clear();

        _groupedToolsById.Clear();
        _groupedToolOrder.Clear();
    }
}
