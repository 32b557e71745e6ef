namespace Mimebex.Logging
{
    /// <summary>
    /// Standard structured logging property keys for consistency across the framework.
    /// Use these constants in log messages for queryable, aggregatable telemetry.
    /// Property-name keys shared by enrichers and the converter; renaming one breaks the match on
    /// the string literals used there.
    /// </summary>
    public static class LogProperties
    {
        /// <summary>
        /// Current add-in version.
        /// </summary>
        public const string AppVersion = nameof(AppVersion);

        /// <summary>
        /// Date this version was installed (UTC).
        /// InstallDate and AppVersion are not set by the enrichers in this assembly.
        /// </summary>
        public const string InstallDate = nameof(InstallDate);

        /// <summary>
        /// In-memory session identifier (generated once per add-in startup).
        /// </summary>
        public const string SessionId = nameof(SessionId);

        /// <summary>
        /// Operating-system version string.
        /// </summary>
        public const string OSVersion = nameof(OSVersion);

        /// <summary>
        /// Whether the add-in process is 64-bit.
        /// </summary>
        public const string Is64BitProcess = nameof(Is64BitProcess);

        public const string Is64BitOperatingSystem = "Is64BitOperatingSystem";

        /// <summary>
        /// Whether a managed debugger is attached.
        /// </summary>
        public const string DebuggerIsAttached = nameof(DebuggerIsAttached);

        /// <summary>
        /// Persistent installation/device identifier.
        /// </summary>
        public const string InstallationId = nameof(InstallationId);

        /// <summary>
        /// Authenticated user identifier.
        /// </summary>
        public const string UserId = nameof(UserId);

        /// <summary>
        /// Correlation identifier that links related events.
        /// </summary>
        public const string CorrelationId = nameof(CorrelationId);

        /// <summary>
        /// Machine-readable operation name (e.g., SettingsChanged, FileImport).
        /// </summary>
        public const string Operation = nameof(Operation);

        /// <summary>
        /// License type metric property.
        /// </summary>
        public const string LicenseType = nameof(LicenseType);

        /// <summary>
        /// License status metric property.
        /// </summary>
        public const string LicenseStatus = nameof(LicenseStatus);

        /// <summary>
        /// License expiration metric property.
        /// </summary>
        public const string LicenseExpiration = nameof(LicenseExpiration);

        /// <summary>
        /// Trial days remaining metric property.
        /// </summary>
        public const string TrialDaysRemaining = nameof(TrialDaysRemaining);

        /// <summary>
        /// UDF category metric property.
        /// </summary>
        public const string UdfCategory = nameof(UdfCategory);

        /// <summary>
        /// UDF function name metric property.
        /// </summary>
        public const string FunctionName = nameof(FunctionName);

        /// <summary>
        /// Duration metric property (milliseconds).
        /// </summary>
        public const string DurationMs = nameof(DurationMs);

        /// <summary>
        /// Error type metric property.
        /// </summary>
        public const string ErrorType = nameof(ErrorType);

        /// <summary>
        /// File type metric property (CSV, HDR, PRO, PRM).
        /// </summary>
        public const string FileType = nameof(FileType);

        /// <summary>
        /// Record count metric property.
        /// </summary>
        public const string RecordCount = nameof(RecordCount);

        /// <summary>
        /// Unit category metric property.
        /// </summary>
        public const string UnitCategory = nameof(UnitCategory);

        /// <summary>
        /// Source unit metric property.
        /// </summary>
        public const string FromUnit = nameof(FromUnit);

        /// <summary>
        /// Target unit metric property.
        /// </summary>
        public const string ToUnit = nameof(ToUnit);

        /// <summary>
        /// UI control identifier.
        /// </summary>
        public const string ControlId = nameof(ControlId);

        /// <summary>
        /// Dialog name.
        /// </summary>
        public const string DialogName = nameof(DialogName);

        /// <summary>
        /// Application setting key.
        /// </summary>
        public const string SettingKey = nameof(SettingKey);

        public const string UserName = "UserName";
        public const string MachineName = "MachineName";
        public const string IPAddresses = "IPAddresses";
    }
}
