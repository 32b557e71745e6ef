namespace Mimebex.Logging
{
    /// <summary>
    /// Property-name keys shared by enrichers and the converter; renaming one breaks the match on
    /// the string literals used there.
    /// </summary>
    public static class LogProperties
    {
        public const string AppVersion = "AppVersion";
        /// <summary>
        /// InstallDate and AppVersion are not set by the enrichers in this assembly.
        /// </summary>
        public const string InstallDate = "InstallDate";
        public const string SessionId = "SessionId";
        public const string OSVersion = "OSVersion";
        public const string Is64BitOperatingSystem = "Is64BitOperatingSystem";
        public const string Is64BitProcess = "Is64BitProcess";
        public const string DebuggerIsAttached = "DebuggerIsAttached";
        public const string UserName = "UserName";
        public const string MachineName = "MachineName";
        public const string IPAddresses = "IPAddresses";
    }
}
