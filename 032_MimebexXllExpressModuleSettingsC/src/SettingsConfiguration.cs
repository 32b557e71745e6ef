/*
 * Holds init-only Settings window values; title and size default to the same values as the
 * interface.
 */
namespace Mimebex.XllExpress.Module.Settings.Contracts;

/// <summary>
/// Default implementation of <see cref="ISettingsConfiguration"/>.
/// </summary>
public sealed class SettingsConfiguration : ISettingsConfiguration
{
    /// <summary>
    /// Callers must set this in the object initializer, or the code will not compile.
    /// </summary>
    public required string TabId { get; init; }

    public string WindowTitle { get; init; } = "Settings";

    public double Width { get; init; } = 700d;

    public double Height { get; init; } = 500d;
}
