using Mimebex.Setting;

namespace Mimebex.XllExpress.DataSources;

/// <summary>
/// The single knob for automatic content updates: <see cref="Key"/>, stored as a bool in the
/// settings.
/// </summary>
public static class ContentUpdateSetting
{
    /// <summary>The settings key: a bool, true unless set otherwise.</summary>
    public const string Key = "Content.AutoUpdate";

    /// <summary>Default on — updates are automatic until someone opts out.</summary>
    public const bool Default = true;

    /// <summary>
    /// Whether updates and downloads are enabled: the value stored under <see cref="Key"/>, or
    /// <see cref="Default"/> when unset. A null service or one that throws reads as the default.
    /// </summary>
    public static bool IsEnabled(ISettingService? settings)
    {
        if (settings is null) return Default;
        // A missing key reads as enabled without calling Get; a stored value decides otherwise,
        // and any exception from the settings service also reads as enabled.
        try { return !settings.Contains(Key) || settings.Get<bool>(Key, Default); }
        catch { return Default; }
    }

    /// <summary>Turns automatic content updates on or off.</summary>
    public static void Set(ISettingService settings, bool enabled)
    {
        ArgumentNullException.ThrowIfNull(settings);
        settings.Set(Key, enabled);
    }
}
