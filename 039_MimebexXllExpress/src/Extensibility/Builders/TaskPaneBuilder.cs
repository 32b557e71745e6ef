/*
 * Collects several kinds of pane registration in memory and answers the host's later lookups by
 * pane ID. Each Register method checks its arguments, then appends a new entry and returns the
 * builder for chaining; a repeated key is skipped with a warning, except for grouped panes, which
 * merge assembly hints instead. Docking panes and grouped panes share one tool list, and the pane
 * ID alone decides which lookup returns a tool. Multi-view panes are assembled only when read:
 * children from RegisterChildView are joined with the parent entry then, so children may be
 * registered before or after their parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mimebex.XllExpress.Extensibility.Ribbon;
using Microsoft.Extensions.Logging;

namespace Mimebex.XllExpress.Extensibility.Builders
{
    /// <summary>
    /// Default implementation of ITaskPaneBuilder.
    /// Stores task pane registrations for later resolution by the host at runtime.
    /// </summary>
    public class TaskPaneBuilder : ITaskPaneBuilder
    {
        /// <summary>
        /// WinForms-hosted panes, keyed by Id; the first registration for an Id wins and later ones
        /// are dropped.
        /// </summary>
        private readonly List<TaskPaneRegistration> _legacyRegistrations = [];
        private readonly List<SingleViewPaneRegistration> _singleViewRegistrations = [];
        private readonly List<DockingPaneRegistration> _dockingPaneRegistrations = [];
        /// <summary>
        /// Tools for both docking and grouped panes, unique per (PaneId, ToolId); nothing checks
        /// that the pane exists, so tools can be added before their pane.
        /// </summary>
        private readonly List<DockingToolDescriptor> _dockingToolDescriptors = [];
        /// <summary>
        /// Parents here always hold an empty Children list; the real children live in
        /// _childViewDescriptors and are attached by GetMultiViewRegistration.
        /// </summary>
        private readonly Dictionary<string, MultiViewPaneRegistration> _multiViewRegistrations = [];
        /// <summary>
        /// Child views, unique per (PaneId, ViewId); also the source of which multi-view panes
        /// exist at all.
        /// </summary>
        private readonly List<ChildViewDescriptor> _childViewDescriptors = [];
        private readonly List<GroupedPaneRegistration> _groupedPaneRegistrations = [];
        /// <summary>
        /// Optional; every log call uses ?., so without a logger duplicates are skipped with no
        /// trace.
        /// </summary>
        private readonly ILogger<TaskPaneBuilder>? _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskPaneBuilder"/> class.
        /// </summary>
        public TaskPaneBuilder(ILogger<TaskPaneBuilder>? logger = null)
        {
            _logger = logger;
        }

        /// <inheritdoc/>
        public IReadOnlyList<TaskPaneRegistration> Registrations => _legacyRegistrations.AsReadOnly();

        /// <summary>
        /// Gets the collection of single-view pane registrations.
        /// </summary>
        public IReadOnlyList<SingleViewPaneRegistration> SingleViewRegistrations =>
            _singleViewRegistrations.AsReadOnly();

        /// <summary>
        /// Gets the collection of docking-pane registrations.
        /// </summary>
        public IReadOnlyList<DockingPaneRegistration> DockingPaneRegistrations =>
            _dockingPaneRegistrations.AsReadOnly();

        /// <summary>
        /// Gets the collection of grouped-pane registrations.
        /// </summary>
        public IReadOnlyList<GroupedPaneRegistration> GroupedPaneRegistrations =>
            _groupedPaneRegistrations.AsReadOnly();

        /// <summary>
        /// Gets the collection of multi-view pane registrations with children attached.
        /// </summary>
        public IReadOnlyList<MultiViewPaneRegistration> MultiViewRegistrations =>
            BuildMultiViewRegistrations().AsReadOnly();

        /// <inheritdoc/>
        public ITaskPaneBuilder RegisterTaskPane<THost>(
            string id,
            string title,
            Func<IServiceProvider, object> viewModelFactory,
            TaskPanePosition position = TaskPanePosition.Right,
            int width = 400)
            where THost : class, new()
        {
            // The constraint names no WinForms type, so the builder loads where WinForms is
            // absent; the Type overload below checks the UserControl base at run time.
            return RegisterTaskPane(typeof(THost), id, title, viewModelFactory, position, width);
        }

        /// <inheritdoc/>
        public ITaskPaneBuilder RegisterTaskPane(
            Type hostType,
            string id,
            string title,
            Func<IServiceProvider, object> viewModelFactory,
            TaskPanePosition position = TaskPanePosition.Right,
            int width = 400)
        {
            // All checks run before any list changes, so a rejected call leaves the builder
            // untouched; an empty id or title throws just as null does.
            ArgumentNullException.ThrowIfNull(hostType);
            ArgumentException.ThrowIfNullOrEmpty(id);
            ArgumentException.ThrowIfNullOrEmpty(title);
            ArgumentNullException.ThrowIfNull(viewModelFactory);

            // IsAssignableFrom accepts UserControl itself and any subclass; a plain class
            // satisfies the generic new() constraint but is rejected here.
            if (!typeof(global::System.Windows.Forms.UserControl).IsAssignableFrom(hostType))
                throw new ArgumentException($"Host type {hostType.Name} must derive from UserControl", nameof(hostType));

            // Prevent duplicate registrations
            if (_legacyRegistrations.Any(r => r.Id == id))
            {
                // The repeat still returns this, so a chain keeps going; ids compare ordinally, so
                // "Chat" and "chat" are two panes.
                _logger?.LogWarning("Task pane {TaskPaneId} is already registered, skipping duplicate", id);
                return this;
            }

            // Width is stored as given; a value of 0 is not replaced with the default here.
            _legacyRegistrations.Add(new TaskPaneRegistration(hostType, id, title, viewModelFactory, position, width));
            _logger?.LogDebug("Registered legacy task pane {TaskPaneId} ({Title}) with host {HostType}", id, title, hostType.Name);
            return this;
        }

        /// <inheritdoc/>
        public ITaskPaneBuilder RegisterSingleViewPane(
            string paneId,
            string title,
            Func<global::System.Windows.FrameworkElement> viewFactory,
            Func<IServiceProvider, object> viewModelFactory,
            TaskPanePosition position = TaskPanePosition.Right,
            int width = 400,
            Type[]? assemblyHints = null,
            IReadOnlyList<PaneToolBarItem>? toolBar = null)
        {
            // Unlike docking tools and child views, a single-view pane requires a view model
            // factory.
            ArgumentException.ThrowIfNullOrEmpty(paneId);
            ArgumentException.ThrowIfNullOrEmpty(title);
            ArgumentNullException.ThrowIfNull(viewFactory);
            ArgumentNullException.ThrowIfNull(viewModelFactory);

            // Prevent duplicate registrations
            if (_singleViewRegistrations.Any(r => r.PaneId == paneId))
            {
                _logger?.LogWarning("Single-view pane {PaneId} is already registered, skipping duplicate", paneId);
                return this;
            }

            // assemblyHints and toolBar are stored as passed and may be null.
            _singleViewRegistrations.Add(new SingleViewPaneRegistration(
                paneId, title, viewFactory, viewModelFactory, position, width, assemblyHints, toolBar));
            _logger?.LogDebug("Registered single-view pane {PaneId} ({Title})", paneId, title);
            return this;
        }

        /// <inheritdoc/>
        public ITaskPaneBuilder RegisterDockingPane(
            string paneId,
            string title,
            Func<global::System.Windows.FrameworkElement> viewFactory,
            Func<IServiceProvider, object> viewModelFactory,
            TaskPanePosition position = TaskPanePosition.Right,
            int width = 400,
            Type[]? assemblyHints = null,
            ToolDockSide dockSide = ToolDockSide.Left)
        {
            ArgumentException.ThrowIfNullOrEmpty(paneId);
            ArgumentException.ThrowIfNullOrEmpty(title);
            ArgumentNullException.ThrowIfNull(viewFactory);
            ArgumentNullException.ThrowIfNull(viewModelFactory);

            // Uniqueness is checked only within this list; the same paneId can also exist as a
            // single-view or grouped pane.
            if (_dockingPaneRegistrations.Any(r => r.PaneId == paneId))
            {
                _logger?.LogWarning("Docking pane {PaneId} is already registered, skipping duplicate", paneId);
                return this;
            }

            // Only the pane is stored; its primary tool is built on each call to
            // GetDockingPaneTools.
            _dockingPaneRegistrations.Add(new DockingPaneRegistration(
                paneId, title, viewFactory, viewModelFactory, position, width, dockSide, assemblyHints));
            _logger?.LogDebug("Registered docking pane {PaneId} ({Title})", paneId, title);
            return this;
        }

        /// <inheritdoc/>
        public ITaskPaneBuilder RegisterDockingTool(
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
            IReadOnlyList<PaneToolBarItem>? toolBar = null)
        {
            // viewModelFactory is optional here and may be stored as null.
            ArgumentException.ThrowIfNullOrEmpty(paneId);
            ArgumentException.ThrowIfNullOrEmpty(toolId);
            ArgumentException.ThrowIfNullOrEmpty(title);
            ArgumentNullException.ThrowIfNull(viewFactory);

            // The key is pane plus tool, so one toolId may appear under two different panes.
            if (_dockingToolDescriptors.Any(t => t.PaneId == paneId && t.ToolId == toolId))
            {
                _logger?.LogWarning("Docking tool {ToolId} in pane {PaneId} is already registered, skipping duplicate", toolId, paneId);
                return this;
            }

            // order is used only by GetGroupedPaneTools; GetDockingPaneTools keeps registration
            // order.
            _dockingToolDescriptors.Add(new DockingToolDescriptor(
                paneId, toolId, title, viewFactory, viewModelFactory, dockSide, dockSize, imageMso, order,
                icon, description, toolBar));
            _logger?.LogDebug("Registered docking tool {ToolId} in pane {PaneId} ({Title})", toolId, paneId, title);
            return this;
        }

        /// <inheritdoc/>
        public ITaskPaneBuilder RegisterGroupedPane(
            string paneId,
            string title,
            TaskPanePosition position = TaskPanePosition.Right,
            int width = 400,
            Type[]? assemblyHints = null)
        {
            // position and width are not validated.
            ArgumentException.ThrowIfNullOrEmpty(paneId);
            ArgumentException.ThrowIfNullOrEmpty(title);

            var existing = _groupedPaneRegistrations.FirstOrDefault(r => r.PaneId == paneId);
            if (existing is not null)
            {
                // Merge assembly hints into the existing registration instead of ignoring
                // the repeated call.
                if (assemblyHints is { Length: > 0 })
                {
                    // Hints merge in first-seen order: existing [A, B] plus new [B, C]
                    // concatenates to A, B, B, C, and Distinct leaves [A, B, C]; null existing
                    // hints count as empty.
                    var mergedHints = (existing.AssemblyHints ?? [])
                        .Concat(assemblyHints)
                        .Distinct()
                        .ToArray();
                    // Records are immutable, so the with copy replaces the entry at the same index
                    // to keep registration order; the later call's title, position and width are
                    // ignored.
                    var idx = _groupedPaneRegistrations.IndexOf(existing);
                    _groupedPaneRegistrations[idx] = existing with { AssemblyHints = mergedHints };
                }
                // A repeat with no hints changes nothing and logs nothing.
                return this;
            }

            _groupedPaneRegistrations.Add(new GroupedPaneRegistration(
                paneId, title, position, width, assemblyHints));
            _logger?.LogDebug("Registered grouped pane {PaneId} ({Title})", paneId, title);
            return this;
        }

        /// <inheritdoc/>
        public ITaskPaneBuilder RegisterMultiViewPane(
            string paneId,
            string title,
            TaskPanePosition position = TaskPanePosition.Right,
            int width = 400)
        {
            ArgumentException.ThrowIfNullOrEmpty(paneId);
            ArgumentException.ThrowIfNullOrEmpty(title);

            if (_multiViewRegistrations.ContainsKey(paneId))
            {
                _logger?.LogWarning("Multi-view pane {PaneId} is already registered, skipping duplicate", paneId);
                return this;
            }

            // Stored with an empty child list; the real children are attached at read time.
            _multiViewRegistrations[paneId] = new MultiViewPaneRegistration(
                paneId, title, position, width, []);

            _logger?.LogDebug("Registered multi-view pane {PaneId} ({Title})", paneId, title);
            return this;
        }

        /// <inheritdoc/>
        public ITaskPaneBuilder RegisterChildView(
            string paneId,
            string viewId,
            string title,
            Func<global::System.Windows.FrameworkElement> viewFactory,
            Func<IServiceProvider, object>? viewModelFactory = null,
            string? imageLarge = null,
            string? imageSmall = null,
            int order = 0,
            Type[]? assemblyHints = null)
        {
            ArgumentException.ThrowIfNullOrEmpty(paneId);
            ArgumentException.ThrowIfNullOrEmpty(viewId);
            ArgumentException.ThrowIfNullOrEmpty(title);
            ArgumentNullException.ThrowIfNull(viewFactory);

            if (_childViewDescriptors.Any(c => c.PaneId == paneId && c.ViewId == viewId))
            {
                _logger?.LogWarning("Child view {ViewId} in pane {PaneId} is already registered, skipping duplicate", viewId, paneId);
                return this;
            }

            // Order and Title stored here drive the child sort in GetMultiViewRegistration.
            _childViewDescriptors.Add(new ChildViewDescriptor(
                paneId, viewId, title, order, viewFactory, viewModelFactory, imageLarge, imageSmall, assemblyHints));
            _logger?.LogDebug("Registered child view {ViewId} in pane {PaneId} ({Title})", viewId, paneId, title);
            return this;
        }

        /// <inheritdoc/>
        public TaskPaneRegistration? GetRegistration(string id)
        {
            // At most one match exists, since duplicates are refused; an unknown id returns null
            // rather than throwing.
            return _legacyRegistrations.FirstOrDefault(r => r.Id == id);
        }

        /// <inheritdoc/>
        public SingleViewPaneRegistration? GetSingleViewRegistration(string paneId)
        {
            return _singleViewRegistrations.FirstOrDefault(r => r.PaneId == paneId);
        }

        /// <inheritdoc/>
        public DockingPaneRegistration? GetDockingPaneRegistration(string paneId)
        {
            return _dockingPaneRegistrations.FirstOrDefault(r => r.PaneId == paneId);
        }

        /// <inheritdoc/>
        public IReadOnlyList<DockingToolDescriptor> GetDockingPaneTools(string paneId)
        {
            // With no docking-pane entry the result is empty, even if tools were registered under
            // that ID; such tools only come back from GetGroupedPaneTools.
            var pane = _dockingPaneRegistrations.FirstOrDefault(r => r.PaneId == paneId);
            if (pane is null) return [];

            // Synthesize the primary tool from the pane registration so it comes first,
            // followed by the tools added through RegisterDockingTool. Convention: the
            // primary tool's ToolId is "<paneId>.primary".
            var synthesizedPrimaryId = $"{paneId}.primary";
            // Explicit tools stay in registration order and are not sorted by Order.
            var explicitTools = _dockingToolDescriptors
                .Where(t => t.PaneId == paneId)
                .ToList();

            // A new descriptor is built on every call: for paneId "copilot" its ToolId is
            // "copilot.primary", and it takes title, factories and dock side from the pane with no
            // dock size.
            var synthesizedPrimary = new DockingToolDescriptor(
                paneId,
                ToolId: synthesizedPrimaryId,
                Title: pane.Title,
                ViewFactory: pane.ViewFactory,
                ViewModelFactory: pane.ViewModelFactory,
                DockSide: pane.DockSide,
                DockSize: null);

            // The synthesized primary is always index 0, ahead of every explicit tool.
            return [synthesizedPrimary, .. explicitTools];
        }

        /// <inheritdoc/>
        public GroupedPaneRegistration? GetGroupedPaneRegistration(string paneId)
        {
            return _groupedPaneRegistrations.FirstOrDefault(r => r.PaneId == paneId);
        }

        /// <inheritdoc/>
        public IReadOnlyList<DockingToolDescriptor> GetGroupedPaneTools(string paneId)
        {
            // Unlike GetDockingPaneTools, the grouped path doesn't synthesize a primary
            // tool. This method just returns the explicit descriptors in `Order` order.
            return _dockingToolDescriptors
                .Where(t => t.PaneId == paneId)
                .OrderBy(t => t.Order)
                .ToList();
        }

        /// <inheritdoc/>
        public MultiViewPaneRegistration? GetMultiViewRegistration(string paneId)
        {
            // Children sort by Order, then Title: two children at Order 0 titled "Beta" and
            // "Alpha" come out Alpha, Beta; a lower Order always wins first.
            var children = _childViewDescriptors
                .Where(c => c.PaneId == paneId)
                .OrderBy(c => c.Order)
                .ThenBy(c => c.Title)
                .ToList();

            // A pane with no children returns null even if RegisterMultiViewPane was called for
            // it.
            if (children.Count == 0) return null;

            // With a parent entry, the with copy keeps its title, position and width; without one,
            // the fallback uses the pane ID as title, Right and 400.
            if (_multiViewRegistrations.TryGetValue(paneId, out var parent))
            {
                return parent with { Children = children };
            }

            // Fallback: pane ID as title, default position and width
            return new MultiViewPaneRegistration(
                paneId, paneId, TaskPanePosition.Right, 400, children);
        }

        /// <summary>
        /// Rebuilt on every read of MultiViewRegistrations. Distinct keeps first appearance, so
        /// panes come out in the order of each one's first child. Each ID comes from an existing
        /// child, so the ! never meets null, and parents without children are left out.
        /// </summary>
        private List<MultiViewPaneRegistration> BuildMultiViewRegistrations()
        {
            return _childViewDescriptors
                .Select(c => c.PaneId)
                .Distinct()
                .Select(id => GetMultiViewRegistration(id)!)
                .ToList();
        }
    }
}
