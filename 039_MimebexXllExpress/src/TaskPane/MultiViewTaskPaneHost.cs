using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.Extensibility.Builders;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// Task pane host for a multi-view pane: one tab per registered child view, in child order
/// (equal orders keep registration order), hosted in WPF through an <see cref="ElementHost"/>.
/// Each child's view and view model are made when the control's handle is created.
/// </summary>
[System.Runtime.InteropServices.ComDefaultInterface(typeof(IMultiViewTaskPaneHost))]
public class MultiViewTaskPaneHost : System.Windows.Forms.UserControl, IMultiViewTaskPaneHost, IModuleTaskPaneHost, ITaskPaneContentDisposer
{
    private readonly List<FrameworkElement> _views = [];
    private ElementHost? _elementHost;
    private TabControl? _tabs;
    private IReadOnlyList<ChildViewDescriptor>? _children;
    private IServiceProvider? _serviceProvider;
    private Type[]? _assemblyHints;
    private ILogger? _logger;
    private string? _pendingViewId;
    private bool _initialized;
    private bool _contentDisposed;

    public MultiViewTaskPaneHost()
    {
        Dock = System.Windows.Forms.DockStyle.Fill;
    }

    /// <summary>Sets the children to show; they are built once the handle exists.</summary>
    public void Configure(IReadOnlyList<ChildViewDescriptor> children, IServiceProvider serviceProvider,
        Type[]? assemblyHints = null, ILogger? logger = null)
    {
        _children = children;
        _serviceProvider = serviceProvider;
        _assemblyHints = assemblyHints;
        _logger = logger;
        if (IsHandleCreated) InitializeContent();
    }

    /// <summary>Selects the child view <paramref name="viewId"/>; before the views exist the last request is kept.</summary>
    public void NavigateTo(string viewId)
    {
        if (_tabs is null)
        {
            _pendingViewId = viewId;
            return;
        }

        var tab = _tabs.Items.OfType<TabItem>().FirstOrDefault(t => Equals(t.Tag, viewId));
        if (tab is not null)
            _tabs.SelectedItem = tab;
    }

    /// <summary>Every child has its own view model, so there is no shared one to bind.</summary>
    public void BindViewModel(object viewModel)
    {
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        InitializeContent();
    }

    private void InitializeContent()
    {
        if (_initialized || _contentDisposed || _children is null || _serviceProvider is null) return;
        _initialized = true;

        if (_assemblyHints is not null)
            foreach (var hint in _assemblyHints) _ = hint.Assembly;

        _tabs = new TabControl();
        // OrderBy is stable, so children with the same order keep their registration order.
        foreach (var child in _children.OrderBy(c => c.Order))
            _tabs.Items.Add(new TabItem { Header = child.Title, Tag = child.ViewId, Content = BuildChild(child) });

        _elementHost = new ElementHost { Dock = System.Windows.Forms.DockStyle.Fill, Child = _tabs };
        Controls.Add(_elementHost);

        if (_pendingViewId is not null)
        {
            NavigateTo(_pendingViewId);
            _pendingViewId = null;
        }
    }

    private FrameworkElement BuildChild(ChildViewDescriptor child)
    {
        try
        {
            using (System.Runtime.Loader.AssemblyLoadContext.EnterContextualReflection(GetType().Assembly))
            {
                var view = child.ViewFactory();
                if (child.ViewModelFactory is not null)
                    view.DataContext = child.ViewModelFactory(_serviceProvider!);
                _views.Add(view);
                return view;
            }
        }
        catch (Exception ex)
        {
            // One failing child leaves its tab with a message; the others still load.
            _logger?.LogError(ex, "Failed to build child view {ViewId} of multi-view pane {PaneId}", child.ViewId, child.PaneId);
            return new TextBlock { Text = "Failed to load this view. See the log for details.", Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };
        }
    }

    public void DisposeContent()
    {
        if (_contentDisposed) return;
        _contentDisposed = true;
        foreach (var view in _views)
            TaskPaneContentDisposal.DisposeDataContext(view, _logger, view.GetType().Name);
        _views.Clear();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeContent();
            _elementHost?.Dispose();
        }
        base.Dispose(disposing);
    }
}
