namespace Mimebex.XllExpress.Module.Settings.Contracts;

/// <summary>
/// Describes the Settings window: the tab it belongs to, its title and its size.
/// </summary>
public interface ISettingsConfiguration
{
    string TabId { get; }

    /// <summary>
    /// Defaults apply only to implementers that don't declare these members themselves.
    /// </summary>
    string WindowTitle => "Settings";

    double Width => 700d;

    double Height => 500d;
}
