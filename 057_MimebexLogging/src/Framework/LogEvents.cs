namespace Mimebex.Logging.Framework
{
    /// <summary>
    /// Standard EventId constants for consistent logging across the framework.
    /// Groups events by category for easy filtering and alerting.
    /// </summary>
    /// <remarks>
    /// Telemetry contract for analytics/BI consumers: these EventId numbers and their
    /// mapped event/action names (ButtonClicked, UdfExecuted, LicenseActivated, ...)
    /// form a stable data contract. Do not renumber existing constants — add new ones at
    /// the end of a range instead. Consumers rely on these values; changing them breaks
    /// PowerBI/Graph queries that filter on EventId.
    /// </remarks>
    public static class LogEvents
    {
        // Lifecycle Events (1000-1999)
        /// <summary>
        /// Add-in initialization started.
        /// </summary>
        public const int AddInOpening = 1000;

        /// <summary>
        /// Add-in initialization completed successfully.
        /// </summary>
        public const int AddInOpened = 1001;

        /// <summary>
        /// Add-in shutdown started.
        /// </summary>
        public const int AddInClosing = 1002;

        /// <summary>
        /// Add-in shutdown completed.
        /// </summary>
        public const int AddInClosed = 1003;

        /// <summary>
        /// Unhandled error in a lifecycle stage.
        /// </summary>
        public const int AddInError = 1004;

        /// <summary>
        /// Ribbon UI finished loading.
        /// </summary>
        public const int RibbonLoaded = 1005;

        /// <summary>
        /// Dependency-injection services registered.
        /// </summary>
        public const int ServicesRegistered = 1006;

        /// <summary>
        /// Excel workbook event handlers registered.
        /// </summary>
        public const int ExcelEventsRegistered = 1007;

        /// <summary>
        /// Excel workbook event handlers unregistered.
        /// </summary>
        public const int ExcelEventsUnregistered = 1008;

        /// <summary>
        /// Manual calculation initiated.
        /// </summary>
        public const int CalculationsStarted = 1009;

        /// <summary>
        /// IntelliSense-style function help tooltips installed.
        /// </summary>
        public const int IntelliSenseInstalled = 1010;

        /// <summary>
        /// UDF discovery process started.
        /// </summary>
        public const int UdfDiscoveryStarted = 1011;

        /// <summary>
        /// UDF registration completed.
        /// </summary>
        public const int UdfRegistrationCompleted = 1012;

        /// <summary>
        /// Error occurred during UDF registration.
        /// </summary>
        public const int UdfRegistrationError = 1013;

        /// <summary>
        /// Add-in session environment info captured (Excel version, locale, separators).
        /// </summary>
        public const int AddInSessionStarted = 1014;

        // Module Lifecycle Events (1100-1199)
        /// <summary>
        /// A module was registered with the lifecycle coordinator.
        /// </summary>
        public const int ModuleRegistered = 1100;

        /// <summary>
        /// A module component was instantiated.
        /// </summary>
        public const int ModuleCreated = 1101;

        /// <summary>
        /// A module was configured with its dependencies.
        /// </summary>
        public const int ModuleConfigured = 1102;

        /// <summary>
        /// Module initialization completed successfully.
        /// </summary>
        public const int ModuleInitialized = 1103;

        /// <summary>
        /// Module initialization failed.
        /// </summary>
        public const int ModuleInitializationFailed = 1104;

        /// <summary>
        /// Module shutdown completed.
        /// </summary>
        public const int ModuleShutdown = 1105;

        /// <summary>
        /// Module shutdown failed.
        /// </summary>
        public const int ModuleShutdownFailed = 1106;

        /// <summary>
        /// All registered modules initialized successfully.
        /// </summary>
        public const int AllModulesInitialized = 1107;

        /// <summary>
        /// A module was registered more than once.
        /// </summary>
        public const int ModuleDuplicateRegistration = 1108;

        /// <summary>
        /// A module dependency could not be resolved.
        /// </summary>
        public const int ModuleDependencyWarning = 1109;

        /// <summary>
        /// Excel autofilter update failed.
        /// </summary>
        public const int FilterUpdateFailed = 1200;

        // License Events (2000-2099)
        /// <summary>
        /// License validation check started.
        /// </summary>
        public const int LicenseCheckStarted = 2000;

        /// <summary>
        /// License is valid.
        /// </summary>
        public const int LicenseValid = 2001;

        /// <summary>
        /// License validation failed.
        /// </summary>
        public const int LicenseInvalid = 2002;

        /// <summary>
        /// License has expired.
        /// </summary>
        public const int LicenseExpired = 2003;

        /// <summary>
        /// New license activated.
        /// </summary>
        public const int LicenseActivated = 2004;

        /// <summary>
        /// License deactivated or removed.
        /// </summary>
        public const int LicenseDeactivated = 2005;

        /// <summary>
        /// Trial period started.
        /// </summary>
        public const int TrialStarted = 2006;

        /// <summary>
        /// Trial period ended.
        /// </summary>
        public const int TrialExpired = 2007;

        /// <summary>
        /// License information refreshed.
        /// </summary>
        public const int LicenseRefreshed = 2008;

        /// <summary>
        /// General license error.
        /// </summary>
        public const int LicenseError = 2009;

        /// <summary>
        /// Feature gate threshold reached.
        /// </summary>
        public const int GatePointReached = 2010;

        // UDF Events (3000-3099)
        /// <summary>
        /// UDF call executed successfully.
        /// </summary>
        public const int UdfExecuted = 3000;

        /// <summary>
        /// UDF call failed.
        /// </summary>
        public const int UdfError = 3001;

        /// <summary>
        /// UDF threw an exception.
        /// </summary>
        public const int UdfException = 3002;

        /// <summary>
        /// UDF result retrieved from cache.
        /// </summary>
        public const int UdfCacheHit = 3003;

        /// <summary>
        /// UDF result had to be computed (cache miss).
        /// </summary>
        public const int UdfCacheMiss = 3004;

        /// <summary>
        /// Calculation cache entries cleared.
        /// </summary>
        public const int UdfCacheCleared = 3005;

        /// <summary>
        /// UDF input validation failed.
        /// </summary>
        public const int UdfInputValidationFailed = 3006;

        /// <summary>
        /// UDF execution exceeded a performance threshold.
        /// </summary>
        public const int UdfPerformanceWarning = 3007;

        /// <summary>
        /// Batch UDF processing started.
        /// </summary>
        public const int UdfBatchStarted = 3008;

        /// <summary>
        /// Batch UDF processing completed.
        /// </summary>
        public const int UdfBatchCompleted = 3009;

        /// <summary>
        /// Add-in session summary (totals, cache hit rate) logged at shutdown.
        /// </summary>
        public const int UdfSessionSummary = 3010;

        /// <summary>
        /// Calculation cache statistics (entries, memory) logged on Excel reset.
        /// </summary>
        public const int UdfCacheStatistics = 3011;

        // User Action Events (4000-4099)
        /// <summary>
        /// Ribbon button clicked.
        /// </summary>
        public const int ButtonClicked = 4000;

        /// <summary>
        /// Menu item selected.
        /// </summary>
        public const int MenuItemSelected = 4001;

        /// <summary>
        /// Function inserted via the function picker.
        /// </summary>
        public const int FunctionInserted = 4002;

        /// <summary>
        /// Snippet inserted.
        /// </summary>
        public const int SnippetInserted = 4003;

        /// <summary>
        /// Dialog or window opened.
        /// </summary>
        public const int DialogOpened = 4004;

        /// <summary>
        /// Dialog or window closed.
        /// </summary>
        public const int DialogClosed = 4005;

        /// <summary>
        /// Ribbon UI error occurred.
        /// </summary>
        public const int RibbonError = 4006;

        /// <summary>
        /// Ribbon tab invalidated for refresh.
        /// </summary>
        public const int RibbonInvalidated = 4007;

        /// <summary>
        /// Sample workbook opened from the Samples gallery.
        /// </summary>
        public const int SamplesClicked = 4008;

        /// <summary>
        /// About dialog opened.
        /// </summary>
        public const int AboutClicked = 4009;

        /// <summary>
        /// TNavigator/IX simulation result file import started.
        /// </summary>
        public const int SimResultImportStarted = 4010;

        /// <summary>
        /// TNavigator/IX simulation result file import completed.
        /// </summary>
        public const int SimResultImportCompleted = 4011;

        /// <summary>
        /// TNavigator PLT file generator opened.
        /// </summary>
        public const int FileGeneratorOpened = 4012;

        // Excel Event System (5000-5099)
        /// <summary>
        /// Workbook activated.
        /// </summary>
        public const int WorkbookActivated = 5000;

        /// <summary>
        /// Workbook deactivated.
        /// </summary>
        public const int WorkbookDeactivated = 5001;

        /// <summary>
        /// Workbook saving.
        /// </summary>
        public const int WorkbookSaving = 5002;

        /// <summary>
        /// Worksheet activated.
        /// </summary>
        public const int SheetActivated = 5003;

        /// <summary>
        /// Cell selection changed.
        /// </summary>
        public const int SelectionChanged = 5004;

        /// <summary>
        /// Formula error detected.
        /// </summary>
        public const int FormulaErrorDetected = 5005;

        /// <summary>
        /// Error processing an Excel event.
        /// </summary>
        public const int ExcelEventError = 5006;

        // File Import/Export Events (6000-6099)
        /// <summary>
        /// File import started.
        /// </summary>
        public const int FileImportStarted = 6000;

        /// <summary>
        /// File import completed successfully.
        /// </summary>
        public const int FileImportCompleted = 6001;

        /// <summary>
        /// File import failed.
        /// </summary>
        public const int FileImportFailed = 6002;

        /// <summary>
        /// File export started.
        /// </summary>
        public const int FileExportStarted = 6003;

        /// <summary>
        /// File export completed successfully.
        /// </summary>
        public const int FileExportCompleted = 6004;

        /// <summary>
        /// File export failed.
        /// </summary>
        public const int FileExportFailed = 6005;

        // Unit Converter Events (7000-7099)
        /// <summary>
        /// Units inserted into worksheet.
        /// </summary>
        public const int UnitConverterUsed = 7000;

        /// <summary>
        /// Worksheet units copied to clipboard.
        /// </summary>
        public const int UnitsCopied = 7001;

        /// <summary>
        /// Source/target units swapped.
        /// </summary>
        public const int UnitsSwapped = 7002;

        /// <summary>
        /// Unit conversion formula inserted.
        /// </summary>
        public const int UnitFormulaInserted = 7003;

        /// <summary>
        /// Unit category filter changed.
        /// </summary>
        public const int UnitCategoryChanged = 7004;

        /// <summary>
        /// Unit converter error.
        /// </summary>
        public const int UnitConverterError = 7005;

        // Settings Events (8000-8099)
        /// <summary>
        /// Settings dialog opened.
        /// </summary>
        public const int SettingsOpened = 8000;

        /// <summary>
        /// A setting value changed.
        /// </summary>
        public const int SettingsChanged = 8001;

        /// <summary>
        /// Settings saved to persistent store.
        /// </summary>
        public const int SettingsSaved = 8002;

        /// <summary>
        /// Usage-feedback opt-in toggled.
        /// </summary>
        public const int FeedbackOptInChanged = 8003;

        /// <summary>
        /// Settings operation error.
        /// </summary>
        public const int SettingsError = 8004;

        // Update Events (9000-9099)
        /// <summary>
        /// Check for updates started.
        /// </summary>
        public const int UpdateCheckStarted = 9000;

        /// <summary>
        /// Update available.
        /// </summary>
        public const int UpdateAvailable = 9001;

        /// <summary>
        /// No update available.
        /// </summary>
        public const int UpdateNotAvailable = 9002;

        /// <summary>
        /// Download started.
        /// </summary>
        public const int UpdateDownloadStarted = 9003;

        /// <summary>
        /// Update installed.
        /// </summary>
        public const int UpdateInstalled = 9004;

        /// <summary>
        /// Update operation error.
        /// </summary>
        public const int UpdateError = 9005;
    }
}
