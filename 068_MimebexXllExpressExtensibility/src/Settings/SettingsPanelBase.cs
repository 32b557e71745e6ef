using CommunityToolkit.Mvvm.ComponentModel;

namespace Mimebex.XllExpress.Extensibility.Settings;

/// <summary>
/// Presentable payload for a settings panel. MVVM-clean: implements
/// <see cref="ObservableObject"/> only — no UI-framework or Windows
/// namespaces. Rendering is the shell adapter's job.
/// </summary>
public abstract class SettingsPanelBase : ObservableObject
{
    /// <summary>
    /// Starts empty rather than null. SetProperty raises PropertyChanged only when the new value
    /// differs from the stored one.
    /// </summary>
    private string _name = string.Empty;

    /// <summary>
    /// The display name of this settings panel.
    /// </summary>
    public string Name
    {
        get => _name;
        // Assigning the same name again raises no notification.
        set => SetProperty(ref _name, value);
    }

    /// <summary>
    /// Sort position among panel items; lower values appear first.
    /// </summary>
    public virtual int Order => 100;

    /// <summary>
    /// Logical grouping name; panels appear under their group's header.
    /// </summary>
    public virtual string Group => "General";
}
