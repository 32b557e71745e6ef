// Stand-in for ActiproSoftware.Shared.Wpf (ActiproSoftware.Windows.Themes): the theme manager, theme
// names, asset resource keys and density setting the project uses. No theme resources are shipped, so
// lookups by these keys find nothing and callers fall back to their own brushes.
using System.Windows;

namespace ActiproSoftware.Windows.Themes;

/// <summary>The application-wide theme settings.</summary>
public static class ThemeManager
{
    /// <summary>Whether Actipro styles the native WPF controls too.</summary>
    public static bool AreNativeThemesEnabled { get; set; }

    /// <summary>The name of the current theme (see <see cref="ThemeNames"/>).</summary>
    public static string? CurrentTheme { get; set; }
}

/// <summary>Names of the themes.</summary>
public static class ThemeNames
{
    public const string Light = "Light";
}

/// <summary>How tightly controls are packed together.</summary>
public enum UserInterfaceDensity
{
    Normal,
    Compact,
}

/// <summary>Resource keys of the theme's brushes.</summary>
public static class AssetResourceKeys
{
    public static ComponentResourceKey ContainerBackgroundLowestBrushKey { get; } = Key(nameof(ContainerBackgroundLowestBrushKey));
    public static ComponentResourceKey ContainerBorderLowBrushKey { get; } = Key(nameof(ContainerBorderLowBrushKey));
    public static ComponentResourceKey ContainerForegroundLowNormalBrushKey { get; } = Key(nameof(ContainerForegroundLowNormalBrushKey));
    public static ComponentResourceKey ColorPaletteBlueBackgroundHighBrushKey { get; } = Key(nameof(ColorPaletteBlueBackgroundHighBrushKey));
    public static ComponentResourceKey ColorPaletteGreenBackgroundHighBrushKey { get; } = Key(nameof(ColorPaletteGreenBackgroundHighBrushKey));
    public static ComponentResourceKey ColorPaletteOrangeBackgroundHighBrushKey { get; } = Key(nameof(ColorPaletteOrangeBackgroundHighBrushKey));

    private static ComponentResourceKey Key(string name) => new(typeof(AssetResourceKeys), name);
}
