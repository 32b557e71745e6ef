using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using ActiproSoftware.Windows.Controls;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// A pane's loading state while its real content is still being built: a spinning
/// ring, turned on its own thread, above a "Loading…" label. The ring may stay blank
/// when its thread fails to start in time; the label is always there.
/// Use <see cref="StopSpinner"/> to stop the ring, or <see cref="ShowError"/> to
/// replace it with an error message.
/// </summary>
internal sealed class TaskPaneLoadingPlaceholder : System.Windows.Controls.UserControl
{
    private const double RingDiameter = 36;
    private const double RingLineThickness = 3;

    private readonly ThreadedSpinnerHost _spinner;
    private readonly System.Windows.Controls.TextBlock _statusText;

    public TaskPaneLoadingPlaceholder(ILogger? logger = null)
    {
        _spinner = new ThreadedSpinnerHost(RingDiameter, RingLineThickness, logger)
        {
            Margin = new Thickness(0, 0, 0, 12),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        };

        _statusText = new System.Windows.Controls.TextBlock
        {
            Text = "Loading…",
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Foreground = SystemColors.GrayTextBrush,
        };

        var layout = new System.Windows.Controls.StackPanel
        {
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
        };
        layout.Children.Add(_spinner);
        layout.Children.Add(_statusText);

        Content = layout;
    }

    /// <summary>The ring's host, for callers that want to know what became of it.</summary>
    internal ThreadedSpinnerHost Spinner => _spinner;

    public void StopSpinner() => _spinner.Stop();

    /// <summary>
    /// Stop the ring at background priority on the given dispatcher, so the caller's
    /// swap to the real content is processed first. Falls back to stopping now when no
    /// dispatcher is given.
    /// </summary>
    public void StopSpinnerAfterNextRender(IUIDispatcher? dispatcher)
    {
        if (dispatcher is null)
        {
            StopSpinner();
            return;
        }

        // Background priority runs after pending layout and render, so the real content appears
        // before the ring stops.
        dispatcher.BeginInvokeBackground(StopSpinner);
    }

    public void ShowError(string message)
    {
        StopSpinner();
        // Collapsed so the blank ring area leaves no gap above the error text.
        _spinner.Visibility = Visibility.Collapsed;
        _statusText.Text = message;
        _statusText.Foreground = System.Windows.Media.Brushes.Firebrick;
    }
}

/// <summary>
/// A CircularProgressBar on its own STA dispatcher thread, mounted into one
/// HostVisual, so the ring keeps turning while the pane's own thread is busy.
/// </summary>
internal sealed class ThreadedSpinnerHost : FrameworkElement
{
    /// <summary>
    /// How long the constructor waits for the spinner thread to get as far as handing
    /// the ring over before going on without it.
    /// </summary>
    private static readonly TimeSpan ReadyTimeout = TimeSpan.FromSeconds(1);

    private readonly Size _size;
    private readonly double _lineThickness;
    private readonly ILogger? _logger;
    private readonly Thread _thread;
    private readonly HostVisual _hostVisual = new();
    /// <summary>
    /// Set once the spinner thread has its presentation source or has given up, whichever comes
    /// first.
    /// </summary>
    private readonly ManualResetEventSlim _ready = new();
    private readonly object _gate = new();

    // The spinner thread's dispatcher, which Stop() shuts down; set under the lock
    // once the thread is running.
    private Dispatcher? _spinnerDispatcher;
    /// <summary>
    /// Read and written only under _gate. Either Stop sees the dispatcher, or Run sees this flag
    /// and exits without running.
    /// </summary>
    private bool _stopRequested;

    public ThreadedSpinnerHost(double diameter, double lineThickness, ILogger? logger)
    {
        _size = new Size(diameter, diameter);
        _lineThickness = lineThickness;
        _logger = logger;
        // Together with VisualChildrenCount and GetVisualChild, this makes the HostVisual this
        // element's only visual child.
        AddVisualChild(_hostVisual);

        // Background so a live spinner never keeps the process alive; STA because WPF needs it for
        // a dispatcher and controls.
        _thread = new Thread(Run) { IsBackground = true, Name = "TaskPaneSpinner" };
        _thread.SetApartmentState(ApartmentState.STA);

        var wait = Stopwatch.StartNew();
        _thread.Start();

        // This blocks the constructing thread for at most ReadyTimeout.
        if (_ready.Wait(ReadyTimeout))
        {
            _logger?.LogDebug("Task-pane loading ring connected in {ElapsedMs} ms", wait.ElapsedMilliseconds);
        }
        else
        {
            _logger?.LogWarning(
                "The task-pane loading ring took longer than {Timeout} to start; it may stay blank until the pane has loaded",
                ReadyTimeout);
        }
    }

    /// <summary>The thread the ring turns on, for a test that needs to know one came to exist.</summary>
    internal Thread SpinnerThread => _thread;

    /// <summary>The ring itself: an indeterminate CircularProgressBar without progress text.</summary>
    internal static CircularProgressBar CreateRing(double diameter, double lineThickness) =>
        new()
        {
            IsIndeterminate = true,
            IsProgressTextAllowed = false,
            Width = diameter,
            Height = diameter,
            LineThickness = lineThickness,
        };

    /// <summary>Stop rendering. Idempotent, and safe on either side of the ring ever arriving.</summary>
    public void Stop()
    {
        Dispatcher? dispatcher;
        lock (_gate)
        {
            if (_stopRequested)
            {
                return;
            }

            _stopRequested = true;
            dispatcher = _spinnerDispatcher;
        }

        // BeginInvokeShutdown is itself thread-safe; a shutdown already in progress
        // makes this a quiet no-op.
        dispatcher?.BeginInvokeShutdown(DispatcherPriority.Send);
    }

    protected override int VisualChildrenCount => 1;

    protected override System.Windows.Media.Visual GetVisualChild(int index)
    {
        if (index != 0)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        return _hostVisual;
    }

    // Fixed size, independent of the panel's constraint: an infinite constraint here
    // would render one gigantic off-screen image for no reason.
    protected override Size MeasureOverride(Size availableSize) => _size;

    // An exception escaping a thread's entry point is handled by nothing at all, so
    // every failure here is logged and the ring is simply left out.
    private void Run()
    {
        Dispatcher dispatcher;
        lock (_gate)
        {
            if (_stopRequested)
            {
                // Stop() arrived before the thread got going: there is nothing to run.
                _ready.Set();
                return;
            }

            // Creates the dispatcher for this thread.
            dispatcher = Dispatcher.CurrentDispatcher;
            _spinnerDispatcher = dispatcher;
        }

        try
        {
            // Connects the HostVisual, which lives on the pane's thread, to a visual tree owned by
            // this thread.
            var source = new VisualTargetPresentationSource(_hostVisual, _size);
            dispatcher.ShutdownStarted += (_, _) => source.Dispose();
            // Signalled before the ring is built, so the constructor waits only for the
            // connection.
            _ready.Set();

            // The ring is built once the dispatcher is pumping, at background priority;
            // a failure to build it shuts the thread down and leaves the label alone.
            dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(() =>
                {
                    try
                    {
                        source.RootVisual = CreateRing(_size.Width, _lineThickness);
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogWarning(ex,
                            "The task-pane loading ring could not be built on its own thread; the pane shows its label without it");
                        // Shutting down ends Dispatcher.Run below, so the thread exits.
                        dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
                    }
                }));
            // Blocks, pumping messages, until the dispatcher is shut down.
            Dispatcher.Run();
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex,
                "The task-pane loading ring could not run on its own thread; the pane shows its label without it");
            // Skipped when a shutdown is already under way.
            if (!dispatcher.HasShutdownStarted)
            {
                dispatcher.InvokeShutdown();
            }
        }
        finally
        {
            // Covers a failure before the ring was handed over, so the constructor's
            // wait does not run out its whole timeout.
            _ready.Set();
        }
    }
}
