using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core;
using Mimebex.XllExpress.Extensibility.Builders;
using Mimebex.XllExpress.Extensibility.Ribbon;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// Managed WinForms <see cref="System.Windows.Forms.UserControl"/> that hosts a WPF <see cref="FrameworkElement"/>
/// via <see cref="ElementHost"/>. Implements <see cref="IModuleTaskPaneHost"/> so that the pre-built TaskPaneFactory
/// can delegate View creation and ViewModel binding on the STA UI thread.
/// </summary>
[System.Runtime.InteropServices.ComDefaultInterface(typeof(IWpfTaskPaneHost))]
public class WpfTaskPaneHost : System.Windows.Forms.UserControl, IWpfTaskPaneHost, IModuleTaskPaneHost, ITaskPaneContentDisposer
{
    private ElementHost? _elementHost;
    private TaskPaneLoadingPlaceholder? _placeholder;
    private FrameworkElement? _view;

    public WpfTaskPaneHost()
    {
        // Fill makes the host take the whole surface of the pane it is placed in.
        Dock = System.Windows.Forms.DockStyle.Fill;
    }

    // Deferred initialization pattern: configured AFTER construction via ConfigureDeferred.
    private Func<FrameworkElement>? _viewFactory;
    private Func<IServiceProvider, object>? _viewModelFactory;
    private IServiceProvider? _serviceProvider;
    private Type[]? _assemblyHints;
    private IUIDispatcher? _dispatcher;
    private Microsoft.Extensions.Logging.ILogger? _logger;
    private string _paneId = "(unknown)";
    private string? _paneTitle;
    private IReadOnlyList<PaneToolBarItem>? _toolBar;
    /// <summary>
    /// Each of these flags only goes from false to true, so each phase runs at most once per
    /// instance.
    /// </summary>
    private bool _initialized;
    private bool _realViewBuilt;
    private bool _contentDisposed;

    // Called after RegisterPane resolves deps; stores factories/services so initialization can be deferred.
    public void ConfigureDeferred(Func<FrameworkElement> viewFactory,
                                  Func<IServiceProvider, object> viewModelFactory,
                                  IServiceProvider serviceProvider,
                                  Type[]? assemblyHints,
                                  IUIDispatcher? dispatcher,
                                  Microsoft.Extensions.Logging.ILogger logger,
                                  string paneId,
                                  IReadOnlyList<PaneToolBarItem>? toolBar = null,
                                  string? paneTitle = null)
    {
        _toolBar = toolBar;
        _paneTitle = paneTitle;
        _viewFactory = viewFactory;
        _viewModelFactory = viewModelFactory;
        _serviceProvider = serviceProvider;
        _assemblyHints = assemblyHints;
        _dispatcher = dispatcher;
        _logger = logger;
        _paneId = paneId;

        // If handle already created (rare), initialize immediately.
        if (IsHandleCreated)
        {
            InitializeContent();
        }
    }

    // Bind a view model to the (already built) WPF view. No XAML, no template — direct DataContext assignment.
    public void BindViewModel(object viewModel)
    {
        // Before the real view is built this does nothing, and BuildRealView later sets the
        // DataContext from the view-model factory anyway.
        if (_view is not null)
            _view.DataContext = viewModel;
    }

    /// <summary>
    /// Null until the real view exists, and null again once the control is disposed.
    /// </summary>
    public object? ViewModel => IsDisposed ? null : _view?.DataContext;

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        InitializeContent();
    }

    private void InitializeContent()
    {
        // Runs at most once, and only after ConfigureDeferred has supplied the factories and the
        // service provider.
        if (_initialized || _viewFactory is null || _viewModelFactory is null || _serviceProvider is null)
            return;

        // Set before any work so a later handle re-creation does not add a second ElementHost.
        _initialized = true;

        // Step 1 (fast): register the loading placeholder immediately so the pane header
        // is visible right away with a loading indicator.
        _placeholder = new TaskPaneLoadingPlaceholder(_logger);
        _elementHost = new ElementHost
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            Child = _placeholder
        };
        Controls.Add(_elementHost);

        // Step 2 (deferred): build the real view on background dispatcher priority.
        // This allows Excel to finish loading the add-in, render frames, and become
        // interactive before the expensive WPF visual-tree construction starts.
        if (_dispatcher is not null)
            _dispatcher.BeginInvokeBackground(BuildRealView);
        else
            BuildRealView(); // rare fallback (no dispatcher captured)
    }

    private void BuildRealView()
    {
        // Also returns when DisposeContent ran first, since it sets _realViewBuilt, or when the
        // control was disposed while this call was queued.
        if (_realViewBuilt || IsDisposed || _viewFactory is null || _viewModelFactory is null || _serviceProvider is null)
            return;

        // Set before the try so a failed build is never retried and the placeholder shows the
        // error instead.
        _realViewBuilt = true;

        try
        {
            // Touch every assembly tied to the pane's View + ViewModel types
            // before the view is created.
            if (_assemblyHints is not null)
            {
                foreach (var hintType in _assemblyHints)
                {
                    _ = hintType.Assembly;
                }
            }

            // Inside this scope, load-by-name reflection done by the factories resolves in the
            // load context of this host's assembly, and leaving the scope restores the previous
            // context.
            using (System.Runtime.Loader.AssemblyLoadContext.EnterContextualReflection(GetType().Assembly))
            {
                _view = _viewFactory();
                // _serviceProvider was checked for null above.
                var vm = _viewModelFactory(_serviceProvider!);

                _view.DataContext = vm;
            }

            if (_elementHost is not null)
                _elementHost.Child = WrapWithToolBar(_view, _view.DataContext);

            // The spinner stops only after the next render, once the swapped-in view is on screen.
            // Clearing the field keeps DisposeContent from touching the replaced placeholder.
            _placeholder?.StopSpinnerAfterNextRender(_dispatcher);
            _placeholder = null;

            _logger?.LogDebug("Single-view task pane {PaneId} real view built and swapped in", _paneId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to build real view for single-view task pane {PaneId}", _paneId);
            // The placeholder is still the visible child at this point, so the message shows in
            // the pane.
            _placeholder?.ShowError("Failed to load this pane. See the log for details.");
        }
    }

    private FrameworkElement WrapWithToolBar(FrameworkElement view, object? viewModel)
    {
        var toolBar = PaneToolBarFactory.CreateToolBar(_paneId, _toolBar, viewModel);
        // When the factory returns null, the view is hosted without a wrapper.
        if (toolBar is null)
            return view;

        var dockPanel = new DockPanel { LastChildFill = true };
        // The toolbar must be added before the view, because with LastChildFill the last child
        // takes the remaining space below it.
        DockPanel.SetDock(toolBar, System.Windows.Controls.Dock.Top);
        dockPanel.Children.Add(toolBar);
        dockPanel.Children.Add(view);
        return dockPanel;
    }

    public void DisposeContent()
    {
        // Idempotent, since both Dispose and outside callers can reach it.
        if (_contentDisposed)
            return;

        _contentDisposed = true;

        // Prevent the deferred BuildRealView task (if still queued) from creating a new
        // View + ViewModel pair AFTER the pane has been closed.
        _realViewBuilt = true;

        _placeholder?.StopSpinner();
        // _view is null here if the real view was never built.
        TaskPaneContentDisposal.DisposeDataContext(_view, _logger, _paneId);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Content is released before the ElementHost is disposed, and the finalizer path
            // (disposing false) skips both.
            DisposeContent();
            _elementHost?.Dispose();
        }
        base.Dispose(disposing);
    }
}
