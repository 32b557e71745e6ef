using System.Windows;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Windows.Forms.Integration;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core;
using Mimebex.XllExpress.Extensibility.Builders;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// Task pane host that shows a WPF DockSitePaneContent inside a Windows Forms user control.
///
/// Construction is split into two phases:
///
///   1. Synchronous: build the placeholder ElementHost and add it as a control.
///   2. Via _dispatcher.BeginInvokeBackground when a dispatcher is given (otherwise directly):
///      build the real DockSitePaneContent, swap it into ElementHost.Child and stop the spinner.
/// </summary>
[ComDefaultInterface(typeof(IDockSitePaneHost))]
public class DockSitePaneHost : System.Windows.Forms.UserControl, IDockSitePaneHost, IModuleTaskPaneHost, ITaskPaneContentDisposer
{
    private ElementHost? _elementHost;
    private TaskPaneLoadingPlaceholder? _placeholder;
    private DockSitePaneContent? _content;

    private System.Collections.Generic.IReadOnlyList<DockingToolDescriptor>? _tools;
    private IServiceProvider? _serviceProvider;
    private Type[]? _assemblyHints;
    private IUIDispatcher? _dispatcher;
    private ILogger? _logger;
    private bool _grouped;
    private bool _initialized;
    private bool _contentBuilt;
    private bool _contentDisposed;
    private string? _pendingActivateToolId;
    private TaskPanePosition _position = TaskPanePosition.Right;
    private string _paneId = "(unknown)";

    public DockSitePaneHost()
    {
        Dock = System.Windows.Forms.DockStyle.Fill;
    }

    /// <summary>Configures the tools to display (single-pane mode — tools sort into per-tool
    /// DockSite windows).</summary>
    public void Configure(System.Collections.Generic.IReadOnlyList<DockingToolDescriptor> tools,
        IServiceProvider serviceProvider, Type[]? assemblyHints = null,
        IUIDispatcher? dispatcher = null, ILogger? logger = null,
        string paneId = "(unknown)")
    {
        _tools = tools;
        _serviceProvider = serviceProvider;
        _assemblyHints = assemblyHints;
        _dispatcher = dispatcher;
        _logger = logger;
        _paneId = paneId;
        _grouped = false;
        // If the handle does not exist yet, OnHandleCreated initializes the content. Whichever of
        // the two runs once tools are set does the work.
        if (IsHandleCreated) InitializeContent();
    }

    /// <summary>Grouped-pane mode — tools render into ONE shared tool-tab rail (VS-code-style):
    /// no per-panel headers, one visible panel at a time. <paramref name="position"/> orients the
    /// rail/layout and may change later (e.g., moved to another xlCTP).</summary>
    public void ConfigureGrouped(System.Collections.Generic.IReadOnlyList<DockingToolDescriptor> tools,
        IServiceProvider serviceProvider, Type[]? assemblyHints = null,
        IUIDispatcher? dispatcher = null, ILogger? logger = null,
        string paneId = "(unknown)", TaskPanePosition position = TaskPanePosition.Right)
    {
        _tools = tools;
        _serviceProvider = serviceProvider;
        _assemblyHints = assemblyHints;
        _dispatcher = dispatcher;
        _logger = logger;
        _paneId = paneId;
        _position = position;
        _grouped = true;
        // If the handle does not exist yet, OnHandleCreated initializes the content. Whichever of
        // the two runs once tools are set does the work.
        if (IsHandleCreated) InitializeContent();
    }

    /// <summary>Switches the visible panel to the tool with the given serialization id.</summary>
    public void ActivateTool(string toolId)
    {
        if (_content is not null)
        {
            _content.ActivateToolById(toolId);
        }
        else
        {
            // Until the real content exists, only the last requested id is kept. It becomes the
            // initial grouped tool.
            _pendingActivateToolId = toolId;
        }
    }

    /// <summary>Returns the View control for the given tool, building it via ViewFactory on demand.
    /// Returns null if the real content has not yet been built.</summary>
    public System.Windows.FrameworkElement? TryGetToolView(string toolId)
        => _content?.TryGetToolView(toolId);

    /// <summary>Re-orients the grouped rail for a new host position (tool moved between xlCTPs).
    /// Applies immediately if real content is up; otherwise remembered for initial build.</summary>
    public void SetPosition(TaskPanePosition position)
    {
        _position = position;
        // Without content, or outside grouped mode, only _position is stored. It is read when the
        // content is built.
        if (_grouped) _content?.SetRailSide(PaneRail.SideFor(position));
    }

    /// <summary>Tool ids currently visible in this grouped pane. Empty until real content is built.</summary>
    public System.Collections.Generic.IReadOnlyList<string> GetVisibleToolIds()
        => _content?.GetVisibleToolIds() ?? System.Array.Empty<string>();

    /// <summary>No-op — grouped tools are self-contained (each builds its own VM in the shell).
    /// Kept to satisfy the <see cref="IModuleTaskPaneHost"/> contract for legacy callers.</summary>
    public void BindViewModel(object viewModel)
    {
        // Grouped tools own their view models; the universal host has no shared VM to bind.
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        InitializeContent();
    }

    private void InitializeContent()
    {
        if (_initialized) return;                  // one-shot per instance: Remove+Add must not re-init
        // A call before Configure is a no-op and does not consume the one-shot flag.
        if (_tools is null || _serviceProvider is null) return;
        _initialized = true;

        _placeholder = new TaskPaneLoadingPlaceholder(_logger);
        _elementHost = new ElementHost
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            Child = _placeholder,
        };
        Controls.Add(_elementHost);

        // The placeholder is added first so something is visible while the real content is built
        // later on the dispatcher.
        if (_dispatcher is not null)
            _dispatcher.BeginInvokeBackground(BuildRealContent);
        else
            BuildRealContent();
    }

    private void BuildRealContent()
    {
        // Runs once per instance.
        if (_contentBuilt || IsDisposed || _tools is null || _serviceProvider is null) return;
        // The flag is set before any work, so a failed build is not retried. DisposeContent also
        // sets it to cancel a queued build.
        _contentBuilt = true;

        try
        {
            // Touch the hinted types so their assemblies are loaded before the content is built.
            if (_assemblyHints is not null)
                foreach (var hint in _assemblyHints) _ = hint.Assembly;

            // Build the real content with this host's assembly as the contextual reflection context.
            using (AssemblyLoadContext.EnterContextualReflection(GetType().Assembly))
            {
                _content = new DockSitePaneContent { Logger = _logger };

                if (_grouped)
                {
                    // The pending id becomes the initial tool and is cleared so it is not
                    // activated a second time below.
                    _content.ConfigureGrouped(_tools!, _serviceProvider!,
                        _pendingActivateToolId, PaneRail.SideFor(_position));
                    _pendingActivateToolId = null;
                }
                else
                {
                    _content.Configure(_tools!, _serviceProvider!);
                }
            }

            // Replacing the child detaches the placeholder. Its spinner stops after the next
            // render and its reference is dropped.
            if (_elementHost is not null) _elementHost.Child = _content;
            _placeholder?.StopSpinnerAfterNextRender(_dispatcher);
            _placeholder = null;
            // a pending tool activation the VSTO ribbon requested before content existed
            if (_pendingActivateToolId is not null)
            {
                _content.ActivateToolById(_pendingActivateToolId);
                _pendingActivateToolId = null;
            }
            _logger?.LogDebug("DockSite task pane {PaneId} real content built and swapped in", _paneId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to build real content for DockSite task pane {PaneId}", _paneId);
            // The placeholder stays as the child and shows the error, because the content was
            // never swapped in.
            _placeholder?.ShowError("Failed to load this pane. See the log for details.");
        }
    }

    /// <summary>Releases the pane's content once: prevents a later content build, stops the
    /// placeholder spinner and disposes the tool view models.</summary>
    public void DisposeContent()
    {
        if (_contentDisposed) return;
        _contentDisposed = true;
        // Any BuildRealContent still queued on the dispatcher returns without building.
        _contentBuilt = true;
        _placeholder?.StopSpinner();
        _content?.DisposeToolViewModels(_logger, _paneId);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // WinForms sites sometimes dispose via Control.Dispose without DisposeContent —
            // make sure module VMs still get released
            DisposeContent();
            // The ElementHost is disposed only after the tool view models have been released.
            _elementHost?.Dispose();
        }
        base.Dispose(disposing);
    }
}
