using ActiproSoftware.Windows.Themes;

namespace Mimebex.XllExpress.Actipro;

/// <summary>
/// Sets up the Actipro theme runtime once, before any module builds its UI: Actipro's styles for
/// the native WPF controls, and the application-wide light theme.
/// </summary>
public static class ActiproBootstrap
{
    private static int _initialized;

    /// <summary>Idempotent: only the first call takes effect.</summary>
    public static void Initialize()
    {
        if (Interlocked.Exchange(ref _initialized, 1) == 1)
            return;

        ThemeManager.AreNativeThemesEnabled = true;
        ThemeManager.CurrentTheme = ThemeNames.Light;
    }
}
