namespace Mimebex.XllExpress.Module.Settings.Contracts;

/// <summary>
/// Stable string IDs for SettingsPanel's host-declared controls.
/// </summary>
public static class SettingsIds
{
    public static class Groups
    {
        /// <summary>
        /// Const values are inlined into referencing assemblies; changing one requires rebuilding
        /// every consumer.
        /// </summary>
        public const string Settings = "SettingsGroup";
    }

    public static class Controls
    {
        public const string SettingsButton = "SettingsButton";
    }
}
