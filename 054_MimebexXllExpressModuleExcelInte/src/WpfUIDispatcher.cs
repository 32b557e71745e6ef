using System.Windows.Threading;
using Mimebex.Excel.Core;

namespace Mimebex.XllExpress.Module.ExcelInterop;

/// <summary>
/// Queues work onto the WPF dispatcher of the thread that first asks for it — Excel's UI thread, where the
/// task panes are built.
/// </summary>
public sealed class WpfUIDispatcher : IUIDispatcher
{
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    /// <inheritdoc />
    public void BeginInvoke(Action action) => _dispatcher.BeginInvoke(action);

    /// <summary>Queues the action behind pending layout and rendering.</summary>
    public void BeginInvokeBackground(Action action) => _dispatcher.BeginInvoke(DispatcherPriority.Background, action);
}
