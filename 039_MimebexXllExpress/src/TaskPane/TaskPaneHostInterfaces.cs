using System.Runtime.InteropServices;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// The COM face of <see cref="WpfTaskPaneHost"/>, named as its default interface: Office reaches a
/// custom task pane's control through COM, and the host's work is done on the managed side.
/// </summary>
[ComVisible(true)]
public interface IWpfTaskPaneHost
{
}

/// <summary>The COM face of <see cref="DockSitePaneHost"/>; see <see cref="IWpfTaskPaneHost"/>.</summary>
[ComVisible(true)]
public interface IDockSitePaneHost
{
}

/// <summary>The COM face of <see cref="MultiViewTaskPaneHost"/>; see <see cref="IWpfTaskPaneHost"/>.</summary>
[ComVisible(true)]
public interface IMultiViewTaskPaneHost
{
}
