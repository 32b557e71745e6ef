using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.Extensibility.Ribbon;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Interface for building task pane registrations with dependency injection support.
/// Extensions use this to register custom task panes with view factories and ViewModel resolution from the host's DI container.
/// </summary>
public interface ITaskPaneBuilder
{
    /// <summary>
    /// Gets the collection of registered task pane registrations.
    /// </summary>
    IReadOnlyList<TaskPaneRegistration> Registrations { get; }

    /// <summary>
    /// Registers a task pane with the specified ID, title, view, view model factory, and customization options.
    /// </summary>
    /// <typeparam name="THost">The UserControl type to use as the host.</typeparam>
    /// <param name="id">Unique ID for the task pane (e.g., "claude-chat", "copilot-chat").</param>
    /// <param name="title">Display title shown in the task pane header.</param>
    /// <param name="viewModelFactory">
    /// Factory function that creates the ViewModel instance.
    /// Receives the host IServiceProvider which has access to all registered services (e.g., FoundationVM, IXllApplication instances, etc.).
    /// </param>
    /// <param name="position">Position on screen (Left/Right/Top/Bottom). Default: Right</param>
    /// <param name="width">Width of the panel in pixels. Default: 400. Use 0 for default width.</param>
    /// <returns>The builder instance for method chaining.</returns>
    ITaskPaneBuilder RegisterTaskPane<THost>(
        string id,
        string title,
        Func<IServiceProvider, object> viewModelFactory,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = 400)
        where THost : class, new();

    /// <summary>
    /// Registers a task pane with an explicit host type (non-generic variant for runtime Type resolution).
    /// </summary>
    /// <param name="hostType">The UserControl type to use as the host (must derive from UserControl).</param>
    /// <param name="id">Unique ID for the task pane.</param>
    /// <param name="title">Display title.</param>
    /// <param name="viewModelFactory">Factory function that creates the ViewModel from IServiceProvider.</param>
    /// <param name="position">Position on screen.</param>
    /// <param name="width">Width in pixels.</param>
    /// <returns>The builder instance for method chaining.</returns>
    ITaskPaneBuilder RegisterTaskPane(
        Type hostType,
        string id,
        string title,
        Func<IServiceProvider, object> viewModelFactory,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = 400);

    /// <summary>
    /// Registers a single-view pane that hosts exactly one Designer-based view (Profile 1).
    /// The view is rendered directly inside the pane host without SwitcherView navigation.
    /// Use this for panes that only have a single view (e.g., chat panel).
    /// </summary>
    /// <param name="paneId">Unique identifier for this pane (must be stable, e.g., "market-data-panel").</param>
    /// <param name="title">Display title shown in the task pane header.</param>
    /// <param name="viewFactory">Factory function that creates the Designer view instance (e.g., () => new MarketDataPanel()).</param>
    /// <param name="viewModelFactory">Factory function that receives IServiceProvider and returns the view model instance.</param>
    /// <param name="position">Position on screen (Left/Right/Top/Bottom). Default: Right.</param>
    /// <param name="width">Width in pixels. Default: 400.</param>
    /// <param name="assemblyHints">
    /// Optional Types pointing at the assemblies the view or its view model live in. When at least
    /// one hint is supplied and a referenced assembly cannot locate an inner WPF control (e.g., an
    /// AXAML to generated-type match is needed), the assembly hints drive a generation sweep
    /// through <see cref="Type.Assembly"/>::<see cref="Assembly.GetTypes"/> before bindings compile.
    /// Pass <c>typeof(MyChatView).Assembly</c> for the SDK's own ChatPanel; pass the same value used
    /// for the view factory for consumer panes. When null, the generic-search fallback applies.
    /// </param>
    /// <returns>The builder instance for method chaining.</returns>
    ITaskPaneBuilder RegisterSingleViewPane(
        string paneId,
        string title,
        Func<global::System.Windows.FrameworkElement> viewFactory,
        Func<IServiceProvider, object> viewModelFactory,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = 400,
        Type[]? assemblyHints = null,
        IReadOnlyList<PaneToolBarItem>? toolBar = null);

    /// <summary>
    /// Registers a pane that hosts an Actipro <see cref="global::ActiproSoftware.Windows.Controls.Docking.DockingWindow"/>
    /// with one primary tool. Use <see cref="RegisterDockingTool"/> to add sibling tools inside the same pane.
    /// </summary>
    /// <param name="paneId">Section identifier (e.g., "com.mimebex.xllexpress.copilot").</param>
    /// <param name="title">Display title rendered in the Section header.</param>
    /// <param name="viewFactory">Factory for the primary tool's view.</param>
    /// <param name="viewModelFactory">Factory receiving <see cref="IServiceProvider"/> and returning the primary tool's view model.</param>
    /// <param name="position">Section position on screen. Default <see cref="TaskPanePosition.Right"/>.</param>
    /// <param name="width">Hint width in pixels. Default: 400.</param>
    /// <param name="assemblyHints">
    /// Optional Types pointing at the assemblies the view or its view model live in. See
    /// <see cref="RegisterSingleViewPane"/> for full semantics.
    /// </param>
    /// <param name="dockSide">Primary tool's default dock side. Default <see cref="ToolDockSide.Left"/>.</param>
    ITaskPaneBuilder RegisterDockingPane(
        string paneId,
        string title,
        Func<global::System.Windows.FrameworkElement> viewFactory,
        Func<IServiceProvider, object> viewModelFactory,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = 400,
        Type[]? assemblyHints = null,
        ToolDockSide dockSide = ToolDockSide.Left);

    /// <summary>
    /// Registers an additional tool inside an existing docking-pane section. The first
    /// registered tool for a given pane becomes the primary; subsequent ones appear as tabs.
    /// </summary>
    /// <param name="paneId">Section identifier of an existing docking pane.</param>
    /// <param name="toolId">Tool identifier (e.g., "com.mimebex.xllexpress.copilot.primary").</param>
    /// <param name="title">Tool display title (used as the tab title and item bar entry).</param>
    /// <param name="viewFactory">Factory for this tool's view.</param>
    /// <param name="viewModelFactory">Optional view model factory.</param>
    /// <param name="dockSide">Tool's default dock side within the section. Default <see cref="ToolDockSide.Right"/>.</param>
    /// <param name="dockSize">Optional dock size request.</param>
    /// <param name="imageMso">Optional MSO icon name; matched against embedded XllExpress icons, else rendered text-only.</param>
    /// <param name="order">Sort order within the section.</param>
    /// <param name="icon">Optional pre-built image source for the item bar.</param>
    /// <param name="description">Optional supplementary description associated with the registration.</param>
    ITaskPaneBuilder RegisterDockingTool(
        string paneId,
        string toolId,
        string title,
        Func<global::System.Windows.FrameworkElement> viewFactory,
        Func<IServiceProvider, object>? viewModelFactory = null,
        ToolDockSide dockSide = ToolDockSide.Right,
        global::System.Windows.Size? dockSize = null,
        string? imageMso = null,
        int order = 0,
        global::System.Windows.Media.ImageSource? icon = null,
        string? description = null,
        IReadOnlyList<PaneToolBarItem>? toolBar = null);

    /// <summary>
    /// Registers a grouped pane that wraps a set of docking tools in a vertical-tab
    /// <c>DockingWindow</c>. Each tab header renders a text-only toggle button plus an
    /// inner name label; tabs display alphabetically by <c>HeaderText</c> without
    /// per-tool icons. Companion buttons are emitted by a plugin-level ribbon
    /// (<see cref="XllRibbonGrouping"/>) bound to <see cref="IRibbonCommandHandler"/>
    /// toggle methods, with state tracked by the <see cref="TaskPane.IPaneRegistry"/>.
    /// </summary>
    /// <param name="paneId">Pane identifier; must be unique.</param>
    /// <param name="title">Display title shown in the hosting Section header.</param>
    /// <param name="position">Screen position of the hosting Section.</param>
    /// <param name="width">Hint width in pixels for the hosting Section.</param>
    /// <param name="assemblyHints">
    /// Optional Types pointing at the assemblies child tools live in. Forwarded to
    /// <see cref="TaskPane.HostableViewBaseInitializer.EnsureViewIsReady"/> for child-view generation.
    /// </param>
    /// <returns>The builder instance for method chaining.</returns>
    ITaskPaneBuilder RegisterGroupedPane(
        string paneId,
        string title,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = 400,
        Type[]? assemblyHints = null);

    /// <summary>
    /// Registers a pane that hosts many child views in a <c>SwitcherView</c>.
    /// Children are added separately via <see cref="RegisterChildView"/>.
    /// </summary>
    /// <param name="paneId">Pane identifier; must match per-child <c>paneId</c> values.</param>
    /// <param name="title">Display title shown in the task pane header.</param>
    /// <param name="position">Screen position. Default: Right.</param>
    /// <param name="width">Width in pixels. Default: 400.</param>
    /// <returns>The builder instance for method chaining.</returns>
    ITaskPaneBuilder RegisterMultiViewPane(
        string paneId,
        string title,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = 400);

    /// <summary>
    /// Registers a single child view within a multi-view pane.
    /// </summary>
    /// <param name="paneId">The parent pane identifier.</param>
    /// <param name="viewId">Unique child view identifier within the pane.</param>
    /// <param name="title">Child view title displayed in the SwitcherView navigation list.</param>
    /// <param name="viewFactory">Factory creating a new instance of the child Designer view.</param>
    /// <param name="viewModelFactory">Optional factory receiving IServiceProvider returning the child's view model.</param>
    /// <param name="imageLarge">Optional image resource URI for the child's large navigation icon.</param>
    /// <param name="imageSmall">Optional image resource URI for the child's small navigation icon.</param>
    /// <param name="order">Sort order within the parent pane's SwitcherView.</param>
    /// <param name="assemblyHints">
    /// Optional Types pointing at the assemblies the child view or its view model live in.
    /// When the parent pane is hosted as a docking tool, the child is wrapped with
    /// <see cref="HostableViewBaseInitializer"/>; passing assembly hints here mirrors the
    /// single-view path and lets the generation sweep cover cross-assembly child controls.
    /// </param>
    ITaskPaneBuilder RegisterChildView(
        string paneId,
        string viewId,
        string title,
        Func<global::System.Windows.FrameworkElement> viewFactory,
        Func<IServiceProvider, object>? viewModelFactory = null,
        string? imageLarge = null,
        string? imageSmall = null,
        int order = 0,
        Type[]? assemblyHints = null);

    /// <summary>
    /// Gets the registration for a specific task pane by ID.
    /// </summary>
    /// <param name="id">Unique ID of the task pane (matches RegisterTaskPane id)</param>
    /// <returns>The registration, or null if not found</returns>
    TaskPaneRegistration? GetRegistration(string id);

    /// <summary>
    /// Gets the single-view registration for a specific pane by ID.
    /// </summary>
    /// <param name="paneId">Unique ID of the pane (matches RegisterSingleViewPane paneId).</param>
    /// <returns>The single-view registration, or null if not found.</returns>
    SingleViewPaneRegistration? GetSingleViewRegistration(string paneId);

    /// <summary>
    /// Gets the docking-pane registration for a specific pane by ID.
    /// </summary>
    /// <param name="paneId">Unique ID of the pane (matches <see cref="RegisterDockingPane"/> paneId).</param>
    /// <returns>The docking-pane registration, or null if not found.</returns>
    DockingPaneRegistration? GetDockingPaneRegistration(string paneId);

    /// <summary>
    /// Gets the docking tools registered for a specific docking-pane section.
    /// The first tool returned is the section primary; subsequent tools appear as tabs in the item bar.
    /// </summary>
    /// <param name="paneId">Section identifier.</param>
    /// <returns>A list of tools; empty if the pane is not registered as a docking pane.</returns>
    IReadOnlyList<DockingToolDescriptor> GetDockingPaneTools(string paneId);

    /// <summary>
    /// Gets the grouped-pane registration for a specific pane by ID.
    /// Returns <c>null</c> if the pane is not registered as a grouped pane.
    /// </summary>
    /// <param name="paneId">Unique ID of the pane (matches <see cref="RegisterGroupedPane"/> paneId).</param>
    /// <returns>The grouped-pane registration, or <c>null</c> if not found.</returns>
    GroupedPaneRegistration? GetGroupedPaneRegistration(string paneId);

    /// <summary>
    /// Gets the docking tools registered for a specific grouped-pane section,
    /// ordered by <see cref="DockingToolDescriptor.Order"/>. Unlike docking-pane
    /// tools, grouped-pane tools are <b>all peers</b> — there is no designated primary.
    /// </summary>
    /// <param name="paneId">Section identifier.</param>
    /// <returns>An ordered list of tools; empty if the pane has no tools.</returns>
    IReadOnlyList<DockingToolDescriptor> GetGroupedPaneTools(string paneId);

    /// <summary>
    /// Gets the multi-view registration for a specific pane by ID.
    /// </summary>
    /// <param name="paneId">Unique ID of the pane (matches RegisterMultiViewPane paneId).</param>
    /// <returns>The multi-view registration, or null if not found.</returns>
    MultiViewPaneRegistration? GetMultiViewRegistration(string paneId);
}

/// <summary>
/// Metadata describing a child view within a multi-view pane.
/// </summary>
public sealed record ChildViewDescriptor(
    string PaneId,
    string ViewId,
    string Title,
    int Order,
    Func<global::System.Windows.FrameworkElement> ViewFactory,
    Func<IServiceProvider, object>? ViewModelFactory,
    string? ImageLarge,
    string? ImageSmall,
    Type[]? AssemblyHints);

/// <summary>
/// Default values shared across pane-registration APIs.
/// </summary>
public static class TaskPaneDefaults
{
    /// <summary>
    /// Default width in DPX for task panes / tool windows. Used when a
    /// registration method doesn't specify an explicit width.
    /// </summary>
    public const int Width = 400;
}

/// <summary>
/// Which edge a tool-window pane should dock to.
/// </summary>
public enum ToolDockSide
{
    /// <summary>
    /// Left is the first member and so has the value 0. This means default(ToolDockSide) and any
    /// unset field of this type stand for Left, and reordering the members would change that. Left
    /// is also the default dockSide of RegisterDockingPane, while RegisterDockingTool defaults to
    /// Right. For Left, a dockSize passed to RegisterDockingTool sets the initial width of the dock
    /// edge.
    /// </summary>
    Left,
    /// <summary>
    /// Right is the default edge for RegisterDockingTool. As with Left, the dockSize given with
    /// this side is read as a width. Tools registered with the same side appear as tabs of one
    /// tabbed window rather than as separate windows.
    /// </summary>
    Right,
    /// <summary>
    /// For Top, the dockSize passed to RegisterDockingTool sets the initial height of the dock
    /// edge, not its width.
    /// </summary>
    Top,
    /// <summary>
    /// As with Top, dockSize is read as a height for Bottom.
    /// </summary>
    Bottom,
}
