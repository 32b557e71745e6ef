using CommunityToolkit.Mvvm.ComponentModel;

namespace Mimebex.XllExpress.TaskPane;

/// <summary>
/// ViewModel base shared by hosted task-pane panels: identity for the host's restore,
/// a title for the pane, and a Status line the pane displays.
/// </summary>
public abstract partial class ToolViewModelBase
    : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    protected ToolViewModelBase(string serializationId, string title)
    {
        SerializationId = serializationId ?? throw new ArgumentNullException(nameof(serializationId));
        // Assigns the backing field, so construction raises no PropertyChanged.
        _title = title ?? throw new ArgumentNullException(nameof(title));
    }

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Derived classes write this line; the pane displays it.
    /// </summary>
    [ObservableProperty]
    private string _status = string.Empty;

    /// <summary>
    /// Plain property: changing it raises no PropertyChanged notification.
    /// </summary>
    public string SerializationId { get; set; }
}
