using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;

namespace Mimebex.XllExpress.Extensibility.Builders;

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

/// <summary>
/// Fluent builder for task pane registration.
/// </summary>
public interface ITaskPaneBuilder
{
    /// <summary>
    /// Registers a task pane hosted by a WinForms user control of type <typeparamref name="THost"/>,
    /// with its ViewModel supplied by <c>viewModelFactory</c>.
    /// </summary>
    ITaskPaneBuilder RegisterTaskPane<THost>(
        string id,
        string title,
        Func<IServiceProvider, object> viewModelFactory,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = TaskPaneDefaults.Width)
        where THost : UserControl, new();

    /// <summary>
    /// Registers a task pane hosted by the given host type, with its ViewModel
    /// supplied by <c>viewModelFactory</c>.
    /// </summary>
    ITaskPaneBuilder RegisterTaskPane(
        Type hostType,
        string id,
        string title,
        Func<IServiceProvider, object> viewModelFactory,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = TaskPaneDefaults.Width);

    /// <summary>
    /// Registers a single-view pane. Creates a WinForms ElementHost that fills the pane.
    /// The view's DataContext is set to the result of <c>viewModelFactory</c>.
    /// <para>Optionally attaches a pane-level toolbar.</para>
    /// </summary>
    /// <param name="paneId">Unique pane identifier.</param>
    /// <param name="title">Display title shown in the task pane header.</param>
    /// <param name="viewFactory">Factory returning the WPF view element.</param>
    /// <param name="viewModelFactory">Factory returning the pane's ViewModel, assigned to <c>DataContext</c>.</param>
    /// <param name="position">Dock position when shown as a task pane.</param>
    /// <param name="width">Width of the pane in DPX.</param>
    /// <param name="assemblyHints">
    /// Optional assembly hints used by assembly-aware theme consumers.
    /// </param>
    /// <param name="toolBar">
    /// Optional pane-level toolbar buttons.
    /// </param>
    ITaskPaneBuilder RegisterSingleViewPane(
        string paneId,
        string title,
        Func<FrameworkElement> viewFactory,
        Func<IServiceProvider, object> viewModelFactory,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = TaskPaneDefaults.Width,
        Type[]? assemblyHints = null,
        IReadOnlyList<PaneToolBarItem>? toolBar = null);

    /// <summary>
    /// Registers a container pane that switches between multiple child views
    /// inside a single pane.
    /// <para>
    /// After registering the container, add children with
    /// <see cref="RegisterChildView"/>, keyed by the container id.
    /// </para>
    /// </summary>
    /// <param name="paneId">Unique identifier for the container pane.</param>
    /// <param name="title">Display title.</param>
    /// <param name="position">Dock position.</param>
    /// <param name="width">Width of the pane in DPX.</param>
    /// <param name="assemblyHints">
    /// Optional assembly hints for themed framework registration.
    /// </param>
    ITaskPaneBuilder RegisterGroupedPane(
        string paneId,
        string title,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = TaskPaneDefaults.Width,
        Type[]? assemblyHints = null);

    /// <summary>
    /// Registers a pane shell that hosts multiple child views.
    /// <para>
    /// The pane itself has no view — child views are registered with
    /// <see cref="RegisterChildView"/>.
    /// </para>
    /// </summary>
    /// <param name="paneId">Unique identifier for the pane.</param>
    /// <param name="title">Display title shown in the pane header.</param>
    /// <param name="position">Dock position.</param>
    /// <param name="width">Width of the pane in DPX.</param>
    ITaskPaneBuilder RegisterMultiViewPane(
        string paneId,
        string title,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = TaskPaneDefaults.Width);

    /// <summary>
    /// Registers a dockable tool window as a tabbed pane on one of Excel's
    /// standard edges. Multiple tools can share the same
    /// <paramref name="dockSide"/> and appear as tabs of one tabbed window.
    /// <para>
    /// Tools live in their own Excel <c>CustomTaskPane</c>, so per-tool
    /// <paramref name="imageMso"/> and <paramref name="toolBar"/> are kept
    /// (unlike <see cref="RegisterChildView"/>, which shares one CTP).
    /// </para>
    /// </summary>
    /// <param name="paneId">
    /// Identifier shared by every <see cref="RegisterDockingTool"/> call for
    /// this tabbed window.
    /// </param>
    /// <param name="toolId">Unique identifier for this tool's tab.</param>
    /// <param name="title">Per-tool tab title (e.g. <c>Sparklines</c>).</param>
    /// <param name="viewFactory">Factory returning the WPF view element.</param>
    /// <param name="viewModelFactory">
    /// Optional factory for the tool's ViewModel; assigned to the element's
    /// <c>DataContext</c>.
    /// </param>
    /// <param name="dockSide">
    /// Which Excel edge to dock at.
    /// </param>
    /// <param name="dockSize">
    /// Optional initial size for the dock edge — width for
    /// <see cref="ToolDockSide.Left"/>/<see cref="ToolDockSide.Right"/>,
    /// height for <see cref="ToolDockSide.Top"/>/<see cref="ToolDockSide.Bottom"/>.
    /// </param>
    /// <param name="imageMso">
    /// Optional imageMso id for the tool's tab.
    /// </param>
    /// <param name="order">
    /// Sort order for the tool's tab button. Tools sharing the same
    /// <paramref name="order"/> keep registration order. Defaults to 0.
    /// </param>
    /// <param name="icon">
    /// Optional WPF <see cref="ImageSource"/> rendered on the tool's tab
    /// button — preferred over <paramref name="imageMso"/> for addin-branded glyphs.
    /// </param>
    /// <param name="description">
    /// Optional one-line description rendered as the tab button's tooltip.
    /// </param>
    /// <param name="toolBar">
    /// Optional pane-level toolbar buttons rendered at the top of the tool's
    /// dock window.
    /// </param>
    ITaskPaneBuilder RegisterDockingTool(
        string paneId,
        string toolId,
        string title,
        Func<FrameworkElement> viewFactory,
        Func<IServiceProvider, object>? viewModelFactory = null,
        ToolDockSide dockSide = ToolDockSide.Right,
        Size? dockSize = null,
        string? imageMso = null,
        int order = 0,
        ImageSource? icon = null,
        string? description = null,
        IReadOnlyList<PaneToolBarItem>? toolBar = null);

    /// <summary>
    /// Registers a tool window as a dockable pane on one of Excel's
    /// standard edges.
    /// </summary>
    /// <param name="paneId">Unique identifier for this tool pane.</param>
    /// <param name="title">Display title.</param>
    /// <param name="viewFactory">Factory returning the view element.</param>
    /// <param name="viewModelFactory">Factory returning the pane's ViewModel.</param>
    /// <param name="position">Dock position when shown as a task pane.</param>
    /// <param name="width">Width of the pane in DPX.</param>
    /// <param name="assemblyHints">Optional assembly hints for themed framework registration.</param>
    /// <param name="dockSide">Which Excel edge to dock at.</param>
    ITaskPaneBuilder RegisterDockingPane(
        string paneId,
        string title,
        Func<FrameworkElement> viewFactory,
        Func<IServiceProvider, object> viewModelFactory,
        TaskPanePosition position = TaskPanePosition.Right,
        int width = TaskPaneDefaults.Width,
        Type[]? assemblyHints = null,
        ToolDockSide dockSide = ToolDockSide.Left);

    /// <summary>
    /// Registers an additional view inside an existing pane.
    /// </summary>
    /// <param name="paneId">The pane identifier passed to the container-capable registration.</param>
    /// <param name="viewId">Unique identifier for the child view.</param>
    /// <param name="title">Display title for the child view.</param>
    /// <param name="viewFactory">Factory returning the view element for this child view.</param>
    /// <param name="viewModelFactory">Optional factory for the view's <c>DataContext</c>.</param>
    /// <param name="imageLarge">
    /// Optional <c>imageMso</c> name for the child's large image.
    /// </param>
    /// <param name="imageSmall">
    /// Optional <c>imageMso</c> name for the child's small image.
    /// </param>
    /// <param name="order">
    /// Sort order of the child view. Views with the same value keep registration order.
    /// </param>
    /// <param name="assemblyHints">
    /// Optional assembly hints for themed framework registration of this child view.
    /// </param>
    ITaskPaneBuilder RegisterChildView(
        string paneId,
        string viewId,
        string title,
        Func<FrameworkElement> viewFactory,
        Func<IServiceProvider, object>? viewModelFactory = null,
        string? imageLarge = null,
        string? imageSmall = null,
        int order = 0,
        Type[]? assemblyHints = null);
}
