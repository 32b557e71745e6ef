// Stand-in for Excel-DNA's custom task panes (ExcelDna.Integration.CustomUI.CustomTaskPane,
// CustomTaskPaneFactory, MsoCTPDockPosition), which no registry here serves. Excel cannot run
// here: a pane is not shown in any Excel window; it holds its content control and its state, and
// once deleted it refuses every use, as a deleted Office pane does.
namespace ExcelDna.Integration.CustomUI;

/// <summary>Office's dock positions for a custom task pane.</summary>
public enum MsoCTPDockPosition
{
    msoCTPDockPositionLeft = 0,
    msoCTPDockPositionTop = 1,
    msoCTPDockPositionRight = 2,
    msoCTPDockPositionBottom = 3,
}

public delegate void DockPositionStateChangeEventHandler(CustomTaskPane customTaskPaneInst);

public sealed class CustomTaskPane
{
    private readonly object _contentControl;
    private MsoCTPDockPosition _dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
    private bool _visible;
    private int _width;
    private bool _deleted;

    internal CustomTaskPane(object contentControl) => _contentControl = contentControl;

    public event DockPositionStateChangeEventHandler? DockPositionStateChange;

    public object ContentControl => Live(_contentControl);

    public bool Visible
    {
        get => Live(_visible);
        set => _visible = Live(value);
    }

    public int Width
    {
        get => Live(_width);
        set => _width = Live(value);
    }

    public MsoCTPDockPosition DockPosition
    {
        get => Live(_dockPosition);
        set
        {
            if (Live(value) == _dockPosition)
            {
                return;
            }

            _dockPosition = value;
            DockPositionStateChange?.Invoke(this);
        }
    }

    public void Delete()
    {
        Live(true);
        _deleted = true;
        _visible = false;
    }

    private T Live<T>(T value) =>
        _deleted ? throw new InvalidOperationException("The custom task pane has been deleted.") : value;
}

public static class CustomTaskPaneFactory
{
    /// <summary>A pane holding a new <paramref name="userControlType"/> for the active window.</summary>
    public static CustomTaskPane CreateCustomTaskPane(Type userControlType, string title) =>
        new(Activator.CreateInstance(userControlType)
            ?? throw new InvalidOperationException($"Cannot create the task pane control {userControlType}."));

    /// <summary>A pane holding a new <paramref name="userControlType"/> for the window <paramref name="parent"/>.</summary>
    public static CustomTaskPane CreateCustomTaskPane(Type userControlType, string title, object parent) =>
        CreateCustomTaskPane(userControlType, title);
}
