using Microsoft.Extensions.Logging;

namespace Mimebex.Logging.Framework;

/// <summary>
/// LoggerMessage delegates for performance-critical paths in the logging framework.
/// </summary>
public static class LoggerExtensions
{
    // ===== Add-in Events (1000-1099) =====

    // Add-in lifecycle messages
    private static readonly Action<ILogger, string, Exception?> _addInOpening =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(1000, "AddInOpening"),
            "Add-in opening: Version={Version}");

    /// <summary>
    /// Every template must name exactly as many placeholders as Define has type arguments. A
    /// mismatch makes Define throw while the class is being initialized, and that surfaces as a
    /// TypeInitializationException on the first call to any method here, not only this event. The
    /// text says "initialized" while the event name is AddInOpened, so queries should match on id
    /// 1001 or the name rather than the wording.
    /// </summary>
    private static readonly Action<ILogger, long, Exception?> _addInOpened =
        LoggerMessage.Define<long>(LogLevel.Information,
            new EventId(1001, "AddInOpened"),
            "Add-in initialized: DurationMs={DurationMs}");

    private static readonly Action<ILogger, Exception?> _addInClosing =
        LoggerMessage.Define(LogLevel.Information,
            new EventId(1002, "AddInClosing"),
            "Add-in closing");

    private static readonly Action<ILogger, Exception?> _addInClosed =
        LoggerMessage.Define(LogLevel.Information,
            new EventId(1003, "AddInClosed"),
            "Add-in closed");

    private static readonly Action<ILogger, string, Exception?> _addInError =
        LoggerMessage.Define<string>(LogLevel.Error,
            new EventId(1004, "AddInError"),
            "Add-in error: Phase={Phase}");

    private static readonly Action<ILogger, Exception?> _ribbonLoaded =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(1005, "RibbonLoaded"),
            "Ribbon loaded");

    private static readonly Action<ILogger, Exception?> _servicesRegistered =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(1006, "ServicesRegistered"),
            "Services registered");

    private static readonly Action<ILogger, Exception?> _excelEventsRegistered =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(1007, "ExcelEventsRegistered"),
            "Excel event handlers registered");

    private static readonly Action<ILogger, Exception?> _excelEventsUnregistered =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(1008, "ExcelEventsUnregistered"),
            "Excel event handlers unregistered");

    private static readonly Action<ILogger, Exception?> _intelliSenseInstalled =
        LoggerMessage.Define(LogLevel.Information,
            new EventId(1010, "IntelliSenseInstalled"),
            "IntelliSense server installed");

    /// <summary>
    /// TypeName is recorded exactly as passed, one event per type scanned, at Debug level.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _udfDiscoveryStarted =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(1011, "UdfDiscoveryStarted"),
            "Discovering UDFs from type {TypeName}");

    private static readonly Action<ILogger, int, Exception?> _udfRegistrationCompleted =
        LoggerMessage.Define<int>(LogLevel.Information,
            new EventId(1012, "UdfRegistrationCompleted"),
            "Registered {Count} UDF functions");

    /// <summary>
    /// Error level with the exception attached. FunctionName names the one function whose
    /// registration failed, while the others may still register.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _udfRegistrationError =
        LoggerMessage.Define<string>(LogLevel.Error,
            new EventId(1013, "UdfRegistrationError"),
            "Failed to create registration for {FunctionName}");

    /// <summary>
    /// Extension method to log add-in opening using high-performance LoggerMessage delegate.
    /// </summary>
    public static void AddInOpening(this ILogger logger, string version)
    {
        // The delegate checks IsEnabled for its level before building the message, so a disabled
        // level costs only that check. Null is passed because this event never carries an
        // exception.
        _addInOpening(logger, version, null);
    }

    /// <summary>
    /// Extension method to log add-in opened using high-performance LoggerMessage delegate.
    /// </summary>
    public static void AddInOpened(this ILogger logger, long durationMs)
    {
        // durationMs is written as-is into DurationMs. The unit lives only in the property name,
        // so callers must pass milliseconds, for example a Stopwatch's ElapsedMilliseconds.
        _addInOpened(logger, durationMs, null);
    }

    /// <summary>
    /// Extension method to log add-in closing using high-performance LoggerMessage delegate.
    /// </summary>
    public static void AddInClosing(this ILogger logger)
    {
        _addInClosing(logger, null);
    }

    /// <summary>
    /// Extension method to log add-in closed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void AddInClosed(this ILogger logger)
    {
        _addInClosed(logger, null);
    }

    /// <summary>
    /// Extension method to log add-in errors using high-performance LoggerMessage delegate.
    /// </summary>
    public static void AddInError(this ILogger logger, string phase, Exception ex)
    {
        // The exception goes into the logger's exception argument, not into the message text.
        // Phase stays a separate property, and providers receive the exception alongside the
        // message.
        _addInError(logger, phase, ex);
    }

    /// <summary>
    /// Extension method to log ribbon loaded using high-performance LoggerMessage delegate.
    /// </summary>
    public static void RibbonLoaded(this ILogger logger)
    {
        _ribbonLoaded(logger, null);
    }

    /// <summary>
    /// Extension method to log services registered using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ServicesRegistered(this ILogger logger)
    {
        _servicesRegistered(logger, null);
    }

    /// <summary>
    /// Extension method to log Excel events registered using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ExcelEventsRegistered(this ILogger logger)
    {
        _excelEventsRegistered(logger, null);
    }

    /// <summary>
    /// Extension method to log Excel events unregistered using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ExcelEventsUnregistered(this ILogger logger)
    {
        _excelEventsUnregistered(logger, null);
    }

    /// <summary>
    /// Extension method to log IntelliSense server installed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void IntelliSenseInstalled(this ILogger logger)
    {
        _intelliSenseInstalled(logger, null);
    }

    /// <summary>
    /// Extension method to log UDF discovery started using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfDiscoveryStarted(this ILogger logger, string typeName)
    {
        _udfDiscoveryStarted(logger, typeName, null);
    }

    /// <summary>
    /// Extension method to log UDF registration completed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfRegistrationCompleted(this ILogger logger, int count)
    {
        _udfRegistrationCompleted(logger, count, null);
    }

    /// <summary>
    /// Extension method to log UDF registration error using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfRegistrationError(this ILogger logger, string functionName, Exception ex)
    {
        _udfRegistrationError(logger, functionName, ex);
    }

    // ===== Module Events (1100-1199) =====

    private static readonly Action<ILogger, string, Exception?> _moduleRegistered =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(1100, "ModuleRegistered"),
            "Module registered: {ModuleType}");

    /// <summary>
    /// Registered and Created record a ModuleType property, while Configured onward record
    /// ModuleId. Following one module through its lifecycle therefore needs both property names.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _moduleCreated =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(1101, "ModuleCreated"),
            "Module created: {ModuleType}");

    private static readonly Action<ILogger, string, Exception?> _moduleConfigured =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(1102, "ModuleConfigured"),
            "Module configured: {ModuleId}");

    /// <summary>
    /// Define binds arguments by position, not by name, so moduleId, version and durationMs must
    /// stay in placeholder order. The template already writes the "v", so pass "1.4.0", which gives
    /// "Module initialized: Core v1.4.0 (120ms)". Passing "v1.4.0" would print "vv1.4.0".
    /// </summary>
    private static readonly Action<ILogger, string, string, long, Exception?> _moduleInitialized =
        LoggerMessage.Define<string, string, long>(LogLevel.Information,
            new EventId(1103, "ModuleInitialized"),
            "Module initialized: {ModuleId} v{Version} ({DurationMs}ms)");

    private static readonly Action<ILogger, string, Exception?> _moduleInitializationFailed =
        LoggerMessage.Define<string>(LogLevel.Error,
            new EventId(1104, "ModuleInitializationFailed"),
            "Module initialization failed: {ModuleId}");

    private static readonly Action<ILogger, string, Exception?> _moduleShutdown =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(1105, "ModuleShutdown"),
            "Module shutdown: {ModuleId}");

    private static readonly Action<ILogger, string, Exception?> _moduleShutdownFailed =
        LoggerMessage.Define<string>(LogLevel.Error,
            new EventId(1106, "ModuleShutdownFailed"),
            "Module shutdown failed: {ModuleId}");

    /// <summary>
    /// The wording stays "All modules initialized" whatever FailedCount is, so alerts should read
    /// FailedCount rather than the text. Example: five modules with one throwing gives "4
    /// succeeded, 1 failed (310ms)". Nothing here checks that the counts add up to the number
    /// registered.
    /// </summary>
    private static readonly Action<ILogger, int, int, long, Exception?> _allModulesInitialized =
        LoggerMessage.Define<int, int, long>(LogLevel.Information,
            new EventId(1107, "AllModulesInitialized"),
            "All modules initialized: {SuccessCount} succeeded, {FailedCount} failed ({TotalDurationMs}ms)");

    /// <summary>
    /// Warning level, unlike the Debug-level registration event, so duplicates still appear when
    /// Debug output is filtered out.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _moduleDuplicateRegistration =
        LoggerMessage.Define<string>(LogLevel.Warning,
            new EventId(1108, "ModuleDuplicateRegistration"),
            "Module already registered: {ModuleType}");

    /// <summary>
    /// Issue is free text placed after " - " in the message; it is not validated or structured
    /// further.
    /// </summary>
    private static readonly Action<ILogger, string, string, Exception?> _moduleDependencyWarning =
        LoggerMessage.Define<string, string>(LogLevel.Warning,
            new EventId(1109, "ModuleDependencyWarning"),
            "Module dependency issue: {ModuleId} - {Issue}");

    /// <summary>
    /// Extension method to log module registered using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ModuleRegistered(this ILogger logger, string moduleType)
    {
        _moduleRegistered(logger, moduleType, null);
    }

    /// <summary>
    /// Extension method to log module created using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ModuleCreated(this ILogger logger, string moduleType)
    {
        _moduleCreated(logger, moduleType, null);
    }

    /// <summary>
    /// Extension method to log module configured using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ModuleConfigured(this ILogger logger, string moduleId)
    {
        _moduleConfigured(logger, moduleId, null);
    }

    /// <summary>
    /// Extension method to log module initialized using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ModuleInitialized(this ILogger logger, string moduleId, string version, long durationMs)
    {
        _moduleInitialized(logger, moduleId, version, durationMs, null);
    }

    /// <summary>
    /// Extension method to log module initialization failed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ModuleInitializationFailed(this ILogger logger, string moduleId, Exception ex)
    {
        _moduleInitializationFailed(logger, moduleId, ex);
    }

    /// <summary>
    /// Extension method to log module shutdown using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ModuleShutdown(this ILogger logger, string moduleId)
    {
        _moduleShutdown(logger, moduleId, null);
    }

    /// <summary>
    /// Extension method to log module shutdown failed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ModuleShutdownFailed(this ILogger logger, string moduleId, Exception ex)
    {
        _moduleShutdownFailed(logger, moduleId, ex);
    }

    /// <summary>
    /// Extension method to log all modules initialized using high-performance LoggerMessage delegate.
    /// </summary>
    public static void AllModulesInitialized(this ILogger logger, int successCount, int failedCount, long totalDurationMs)
    {
        _allModulesInitialized(logger, successCount, failedCount, totalDurationMs, null);
    }

    /// <summary>
    /// Extension method to log module duplicate registration using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ModuleDuplicateRegistration(this ILogger logger, string moduleType)
    {
        _moduleDuplicateRegistration(logger, moduleType, null);
    }

    /// <summary>
    /// Extension method to log module dependency warning using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ModuleDependencyWarning(this ILogger logger, string moduleId, string issue)
    {
        _moduleDependencyWarning(logger, moduleId, issue, null);
    }

    // ===== Licensing Events (2001-2099) =====

    private static readonly Action<ILogger, string, string, Exception?> _licenseValid =
        LoggerMessage.Define<string, string>(LogLevel.Information,
            new EventId(2001, "LicenseValid"),
            "License valid: Type={LicenseType}, Expires={ExpirationDate}");

    /// <summary>
    /// LicenseInvalid is a Warning with a Reason string and no exception. LicenseError (2009) is
    /// Error level and relies entirely on the exception it carries.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _licenseInvalid =
        LoggerMessage.Define<string>(LogLevel.Warning,
            new EventId(2002, "LicenseInvalid"),
            "License invalid: Reason={Reason}");

    private static readonly Action<ILogger, Exception?> _licenseExpired =
        LoggerMessage.Define(LogLevel.Warning,
            new EventId(2003, "LicenseExpired"),
            "License expired");

    private static readonly Action<ILogger, string, Exception?> _licenseActivated =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(2004, "LicenseActivated"),
            "License activated: Type={LicenseType}");

    private static readonly Action<ILogger, Exception?> _licenseDeactivated =
        LoggerMessage.Define(LogLevel.Information,
            new EventId(2005, "LicenseDeactivated"),
            "License deactivated");

    private static readonly Action<ILogger, int, Exception?> _trialStarted =
        LoggerMessage.Define<int>(LogLevel.Information,
            new EventId(2006, "TrialStarted"),
            "Trial started: DaysRemaining={DaysRemaining}");

    private static readonly Action<ILogger, Exception?> _trialExpired =
        LoggerMessage.Define(LogLevel.Warning,
            new EventId(2007, "TrialExpired"),
            "Trial expired");

    /// <summary>
    /// Ids are given explicitly, so declaring 2010 before 2009 changes nothing about either event.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _gatePointReached =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(2010, "GatePointReached"),
            "Gate point reached: GatePoint={GatePoint}");

    private static readonly Action<ILogger, Exception?> _licenseError =
        LoggerMessage.Define(LogLevel.Error,
            new EventId(2009, "LicenseError"),
            "License error");

    /// <summary>
    /// Extension method to log license valid using high-performance LoggerMessage delegate.
    /// </summary>
    public static void LicenseValid(this ILogger logger, string licenseType, string expirationDate)
    {
        // Both values are strings. The expiration date is logged exactly as the caller formatted
        // it; nothing here parses or normalises it, and swapping the two arguments would go
        // unnoticed.
        _licenseValid(logger, licenseType, expirationDate, null);
    }

    /// <summary>
    /// Extension method to log license invalid using high-performance LoggerMessage delegate.
    /// </summary>
    public static void LicenseInvalid(this ILogger logger, string reason)
    {
        _licenseInvalid(logger, reason, null);
    }

    /// <summary>
    /// Extension method to log license expired using high-performance LoggerMessage delegate.
    /// </summary>
    public static void LicenseExpired(this ILogger logger)
    {
        _licenseExpired(logger, null);
    }

    /// <summary>
    /// Extension method to log license activated using high-performance LoggerMessage delegate.
    /// </summary>
    public static void LicenseActivated(this ILogger logger, string licenseType)
    {
        _licenseActivated(logger, licenseType, null);
    }

    /// <summary>
    /// Extension method to log license deactivated using high-performance LoggerMessage delegate.
    /// </summary>
    public static void LicenseDeactivated(this ILogger logger)
    {
        _licenseDeactivated(logger, null);
    }

    /// <summary>
    /// Extension method to log trial started using high-performance LoggerMessage delegate.
    /// </summary>
    public static void TrialStarted(this ILogger logger, int daysRemaining)
    {
        // daysRemaining is logged as given. Zero or negative values are not rejected here.
        _trialStarted(logger, daysRemaining, null);
    }

    /// <summary>
    /// Extension method to log trial expired using high-performance LoggerMessage delegate.
    /// </summary>
    public static void TrialExpired(this ILogger logger)
    {
        _trialExpired(logger, null);
    }

    /// <summary>
    /// Extension method to log gate point reached using high-performance LoggerMessage delegate.
    /// </summary>
    public static void GatePointReached(this ILogger logger, string gatePoint)
    {
        _gatePointReached(logger, gatePoint, null);
    }

    /// <summary>
    /// Extension method to log license error using high-performance LoggerMessage delegate.
    /// </summary>
    public static void LicenseError(this ILogger logger, Exception ex)
    {
        // The template has no placeholders, so the exception is the only detail recorded. The same
        // holds for UnitConverterError, SettingsError and UpdateError.
        _licenseError(logger, ex);
    }

    // ===== UDF Events (3000-3099) =====

    private static readonly Action<ILogger, string, long, Exception?> _udfExecuted =
        LoggerMessage.Define<string, long>(LogLevel.Debug,
            new EventId(3000, "UdfExecuted"),
            "UDF executed: Function={FunctionName}, DurationMs={DurationMs}");

    /// <summary>
    /// UdfError is Warning level and carries no exception; UdfException (3002) is Error level and
    /// carries one. Choose between them by whether an exception object exists.
    /// </summary>
    private static readonly Action<ILogger, string, string, Exception?> _udfError =
        LoggerMessage.Define<string, string>(LogLevel.Warning,
            new EventId(3001, "UdfError"),
            "UDF error: Function={FunctionName}, ErrorType={ErrorType}");

    private static readonly Action<ILogger, string, Exception?> _udfException =
        LoggerMessage.Define<string>(LogLevel.Error,
            new EventId(3002, "UdfException"),
            "UDF exception: Function={FunctionName}");

    private static readonly Action<ILogger, int, Exception?> _udfCacheCleared =
        LoggerMessage.Define<int>(LogLevel.Information,
            new EventId(3005, "UdfCacheCleared"),
            "UDF cache cleared: EntriesCleared={EntriesCleared}");

    /// <summary>
    /// Shares EventId 3005 and the name UdfCacheCleared with the counted form above. Filters on the
    /// id or name catch both overloads; only the EntriesCleared property is missing from this one.
    /// </summary>
    private static readonly Action<ILogger, Exception?> _udfCacheClearedNoCount =
        LoggerMessage.Define(LogLevel.Information,
            new EventId(3005, "UdfCacheCleared"),
            "UDF cache cleared");

    private static readonly Action<ILogger, int, Exception?> _udfSessionSummary =
        LoggerMessage.Define<int>(LogLevel.Information,
            new EventId(3010, "UdfSessionSummary"),
            "UDF session summary: TotalFunctions={TotalFunctions}");

    /// <summary>
    /// HitRate uses the P2 format, so the value must be a fraction, not a percentage. 0.8532
    /// renders as "85.32 %" under the invariant culture the formatter uses; passing 85.32 would
    /// render as "8,532.00 %". Hits and misses are logged as given, and nothing here checks that
    /// they match the rate.
    /// </summary>
    private static readonly Action<ILogger, long, long, double, Exception?> _udfCacheStatistics =
        LoggerMessage.Define<long, long, double>(LogLevel.Information,
            new EventId(3011, "UdfCacheStatistics"),
            "UDF cache statistics: Hits={CacheHits}, Misses={CacheMisses}, HitRate={HitRate:P2}");

    /// <summary>
    /// Records whatever duration it is given. The threshold that decides when a call counts as slow
    /// lies with the caller.
    /// </summary>
    private static readonly Action<ILogger, string, long, Exception?> _udfPerformanceWarning =
        LoggerMessage.Define<string, long>(LogLevel.Warning,
            new EventId(3007, "UdfPerformanceWarning"),
            "UDF performance warning: Function={FunctionName}, DurationMs={DurationMs}");

    /// <summary>
    /// Extension method to log UDF executed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfExecuted(this ILogger logger, string functionName, long durationMs)
    {
        // Debug level on a per-call path. Arguments are passed as typed values, so nothing is
        // boxed or formatted unless Debug is enabled for this logger.
        _udfExecuted(logger, functionName, durationMs, null);
    }

    /// <summary>
    /// Extension method to log UDF error using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfError(this ILogger logger, string functionName, string errorType)
    {
        _udfError(logger, functionName, errorType, null);
    }

    /// <summary>
    /// Extension method to log UDF exception using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfException(this ILogger logger, string functionName, Exception ex)
    {
        _udfException(logger, functionName, ex);
    }

    /// <summary>
    /// Extension method to log UDF cache cleared using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfCacheCleared(this ILogger logger, int entriesCleared)
    {
        _udfCacheCleared(logger, entriesCleared, null);
    }

    /// <summary>
    /// Extension method to log UDF cache cleared (no entries count) using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfCacheCleared(this ILogger logger)
    {
        _udfCacheClearedNoCount(logger, null);
    }

    /// <summary>
    /// Extension method to log UDF session summary using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfSessionSummary(this ILogger logger, int totalFunctions)
    {
        _udfSessionSummary(logger, totalFunctions, null);
    }

    /// <summary>
    /// Extension method to log UDF cache statistics using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfCacheStatistics(this ILogger logger, long hits, long misses, double hitRate)
    {
        // hitRate goes straight into the P2 placeholder. With hits = 3 and misses = 1 the expected
        // argument is 0.75, shown as "75.00 %".
        _udfCacheStatistics(logger, hits, misses, hitRate, null);
    }

    /// <summary>
    /// Extension method to log UDF performance warning using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UdfPerformanceWarning(this ILogger logger, string functionName, long durationMs)
    {
        _udfPerformanceWarning(logger, functionName, durationMs, null);
    }

    // ===== UI Events (4000-4099) =====

    private static readonly Action<ILogger, string, Exception?> _buttonClicked =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(4000, "ButtonClicked"),
            "Button clicked: ControlId={ControlId}");

    /// <summary>
    /// ControlId is shared with ButtonClicked and RibbonError, so all ribbon activity can be
    /// grouped on that one property.
    /// </summary>
    private static readonly Action<ILogger, string, string, Exception?> _menuItemSelected =
        LoggerMessage.Define<string, string>(LogLevel.Information,
            new EventId(4001, "MenuItemSelected"),
            "Menu item selected: ControlId={ControlId}, ItemId={ItemId}");

    /// <summary>
    /// FunctionName is the same property name the UDF events use. Keeping the spelling identical
    /// lets one query join inserts with executions and errors.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _functionInserted =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(4002, "FunctionInserted"),
            "Function inserted: Function={FunctionName}");

    private static readonly Action<ILogger, string, Exception?> _snippetInserted =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(4003, "SnippetInserted"),
            "Snippet inserted: Snippet={SnippetName}");

    private static readonly Action<ILogger, string, Exception?> _dialogOpened =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(4004, "DialogOpened"),
            "Dialog opened: Dialog={DialogName}");

    private static readonly Action<ILogger, string, Exception?> _dialogClosed =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(4005, "DialogClosed"),
            "Dialog closed: Dialog={DialogName}");

    private static readonly Action<ILogger, string, Exception?> _ribbonError =
        LoggerMessage.Define<string>(LogLevel.Error,
            new EventId(4006, "RibbonError"),
            "Ribbon error: ControlId={ControlId}");

    /// <summary>
    /// Extension method to log button clicked using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ButtonClicked(this ILogger logger, string controlId)
    {
        _buttonClicked(logger, controlId, null);
    }

    /// <summary>
    /// Extension method to log menu item selected using high-performance LoggerMessage delegate.
    /// </summary>
    public static void MenuItemSelected(this ILogger logger, string controlId, string itemId)
    {
        _menuItemSelected(logger, controlId, itemId, null);
    }

    /// <summary>
    /// Extension method to log function inserted using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FunctionInserted(this ILogger logger, string functionName)
    {
        _functionInserted(logger, functionName, null);
    }

    /// <summary>
    /// Extension method to log snippet inserted using high-performance LoggerMessage delegate.
    /// </summary>
    public static void SnippetInserted(this ILogger logger, string snippetName)
    {
        _snippetInserted(logger, snippetName, null);
    }

    /// <summary>
    /// Extension method to log dialog opened using high-performance LoggerMessage delegate.
    /// </summary>
    public static void DialogOpened(this ILogger logger, string dialogName)
    {
        _dialogOpened(logger, dialogName, null);
    }

    /// <summary>
    /// Extension method to log dialog closed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void DialogClosed(this ILogger logger, string dialogName)
    {
        _dialogClosed(logger, dialogName, null);
    }

    /// <summary>
    /// Extension method to log ribbon error using high-performance LoggerMessage delegate.
    /// </summary>
    public static void RibbonError(this ILogger logger, string controlId, Exception ex)
    {
        _ribbonError(logger, controlId, ex);
    }

    /// <summary>
    /// Declared after the methods above it. The runtime initializes static fields before they are
    /// first read, so where the field sits in the file does not matter.
    /// </summary>
    private static readonly Action<ILogger, Exception?> _samplesClicked =
        LoggerMessage.Define(LogLevel.Information,
            new EventId(4008, "SamplesClicked"),
            "Samples folder opened");

    /// <summary>
    /// Extension method to log samples clicked using high-performance LoggerMessage delegate.
    /// </summary>
    public static void SamplesClicked(this ILogger logger)
    {
        _samplesClicked(logger, null);
    }

    private static readonly Action<ILogger, int, Exception?> _simResultImportStarted =
        LoggerMessage.Define<int>(LogLevel.Information,
            new EventId(4010, "SimResultImportStarted"),
            "Simulation results import started: Vectors={VectorCount}");

    /// <summary>
    /// Vectors and sheets are independent counts. For example, 120 vectors spread over 3 sheets
    /// renders "Vectors=120 Sheets=3".
    /// </summary>
    private static readonly Action<ILogger, int, int, Exception?> _simResultImportCompleted =
        LoggerMessage.Define<int, int>(LogLevel.Information,
            new EventId(4011, "SimResultImportCompleted"),
            "Simulation results import completed: Vectors={VectorCount} Sheets={SheetCount}");

    private static readonly Action<ILogger, Exception?> _fileGeneratorOpened =
        LoggerMessage.Define(LogLevel.Information,
            new EventId(4012, "FileGeneratorOpened"),
            "File generator dialog opened");

    /// <summary>
    /// Extension method to log simulation result import started using high-performance LoggerMessage delegate.
    /// </summary>
    public static void SimResultImportStarted(this ILogger logger, int vectorCount)
    {
        _simResultImportStarted(logger, vectorCount, null);
    }

    /// <summary>
    /// Extension method to log simulation result import completed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void SimResultImportCompleted(this ILogger logger, int vectorCount, int sheetCount)
    {
        _simResultImportCompleted(logger, vectorCount, sheetCount, null);
    }

    /// <summary>
    /// Extension method to log file generator dialog opened using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FileGeneratorOpened(this ILogger logger)
    {
        _fileGeneratorOpened(logger, null);
    }

    // ===== Excel Lifecycle Events (5000-5099) =====

    private static readonly Action<ILogger, Exception?> _workbookActivated =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(5000, "WorkbookActivated"),
            "Workbook activated");

    private static readonly Action<ILogger, Exception?> _workbookDeactivated =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(5001, "WorkbookDeactivated"),
            "Workbook deactivated");

    private static readonly Action<ILogger, Exception?> _workbookSaving =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(5002, "WorkbookSaving"),
            "Workbook saving");

    private static readonly Action<ILogger, Exception?> _sheetActivated =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(5003, "SheetActivated"),
            "Sheet activated");

    /// <summary>
    /// Uses the same FunctionName and ErrorType properties as UdfError but its own id, 5005.
    /// Queries can tell worksheet-level errors apart from UDF-reported ones by id alone.
    /// </summary>
    private static readonly Action<ILogger, string, string, Exception?> _formulaErrorDetected =
        LoggerMessage.Define<string, string>(LogLevel.Warning,
            new EventId(5005, "FormulaErrorDetected"),
            "Formula error: Function={FunctionName}, ErrorType={ErrorType}");

    private static readonly Action<ILogger, string, Exception?> _excelEventError =
        LoggerMessage.Define<string>(LogLevel.Error,
            new EventId(5006, "ExcelEventError"),
            "Excel event error: Event={EventName}");

    /// <summary>
    /// Extension method to log workbook activated using high-performance LoggerMessage delegate.
    /// </summary>
    public static void WorkbookActivated(this ILogger logger)
    {
        _workbookActivated(logger, null);
    }

    /// <summary>
    /// Extension method to log workbook deactivated using high-performance LoggerMessage delegate.
    /// </summary>
    public static void WorkbookDeactivated(this ILogger logger)
    {
        _workbookDeactivated(logger, null);
    }

    /// <summary>
    /// Extension method to log workbook saving using high-performance LoggerMessage delegate.
    /// </summary>
    public static void WorkbookSaving(this ILogger logger)
    {
        _workbookSaving(logger, null);
    }

    /// <summary>
    /// Extension method to log sheet activated using high-performance LoggerMessage delegate.
    /// </summary>
    public static void SheetActivated(this ILogger logger)
    {
        _sheetActivated(logger, null);
    }

    /// <summary>
    /// Extension method to log formula error detected using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FormulaErrorDetected(this ILogger logger, string functionName, string errorType)
    {
        _formulaErrorDetected(logger, functionName, errorType, null);
    }

    /// <summary>
    /// Extension method to log Excel event error using high-performance LoggerMessage delegate.
    /// </summary>
    public static void ExcelEventError(this ILogger logger, string eventName, Exception ex)
    {
        _excelEventError(logger, eventName, ex);
    }

    // ===== File Operations Events (6000-6099) =====

    private static readonly Action<ILogger, string, Exception?> _fileImportStarted =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(6000, "FileImportStarted"),
            "Import started: FileType={FileType}");

    /// <summary>
    /// RecordCount is an int and DurationMs a long. For example: "Import completed: FileType=CSV,
    /// RecordCount=2500, DurationMs=840".
    /// </summary>
    private static readonly Action<ILogger, string, int, long, Exception?> _fileImportCompleted =
        LoggerMessage.Define<string, int, long>(LogLevel.Information,
            new EventId(6001, "FileImportCompleted"),
            "Import completed: FileType={FileType}, RecordCount={RecordCount}, DurationMs={DurationMs}");

    private static readonly Action<ILogger, string, Exception?> _fileImportFailed =
        LoggerMessage.Define<string>(LogLevel.Error,
            new EventId(6002, "FileImportFailed"),
            "Import failed: FileType={FileType}");

    private static readonly Action<ILogger, string, Exception?> _fileExportStarted =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(6003, "FileExportStarted"),
            "Export started: FileType={FileType}");

    private static readonly Action<ILogger, string, int, long, Exception?> _fileExportCompleted =
        LoggerMessage.Define<string, int, long>(LogLevel.Information,
            new EventId(6004, "FileExportCompleted"),
            "Export completed: FileType={FileType}, RecordCount={RecordCount}, DurationMs={DurationMs}");

    private static readonly Action<ILogger, string, Exception?> _fileExportFailed =
        LoggerMessage.Define<string>(LogLevel.Error,
            new EventId(6005, "FileExportFailed"),
            "Export failed: FileType={FileType}");

    /// <summary>
    /// Extension method to log file import started using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FileImportStarted(this ILogger logger, string fileType)
    {
        _fileImportStarted(logger, fileType, null);
    }

    /// <summary>
    /// Extension method to log file import completed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FileImportCompleted(this ILogger logger, string fileType, int recordCount, long durationMs)
    {
        _fileImportCompleted(logger, fileType, recordCount, durationMs, null);
    }

    /// <summary>
    /// Extension method to log file import failed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FileImportFailed(this ILogger logger, string fileType, Exception ex)
    {
        // Only FileType appears in the text. The path and cause travel with the exception, so the
        // exception should always be the one actually thrown.
        _fileImportFailed(logger, fileType, ex);
    }

    /// <summary>
    /// Extension method to log file export started using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FileExportStarted(this ILogger logger, string fileType)
    {
        _fileExportStarted(logger, fileType, null);
    }

    /// <summary>
    /// Extension method to log file export completed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FileExportCompleted(this ILogger logger, string fileType, int recordCount, long durationMs)
    {
        _fileExportCompleted(logger, fileType, recordCount, durationMs, null);
    }

    /// <summary>
    /// Extension method to log file export failed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FileExportFailed(this ILogger logger, string fileType, Exception ex)
    {
        _fileExportFailed(logger, fileType, ex);
    }

    // ===== Unit Converter Events (7000-7099) =====

    private static readonly Action<ILogger, string, string, string, Exception?> _unitConverterUsed =
        LoggerMessage.Define<string, string, string>(LogLevel.Information,
            new EventId(7000, "UnitConverterUsed"),
            "Unit conversion: Category={Category}, From={FromUnit}, To={ToUnit}");

    private static readonly Action<ILogger, Exception?> _unitsCopied =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(7001, "UnitsCopied"),
            "Result copied to clipboard");

    private static readonly Action<ILogger, Exception?> _unitsSwapped =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(7002, "UnitsSwapped"),
            "Units swapped");

    private static readonly Action<ILogger, string, Exception?> _unitCategoryChanged =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(7004, "UnitCategoryChanged"),
            "Unit category changed: Category={Category}");

    private static readonly Action<ILogger, Exception?> _unitConverterError =
        LoggerMessage.Define(LogLevel.Error,
            new EventId(7005, "UnitConverterError"),
            "Unit converter error");

    /// <summary>
    /// Mode comes first in both the signature and the template, ahead of the two units. Reordering
    /// the string arguments would mislabel them without any compile error.
    /// </summary>
    private static readonly Action<ILogger, string, string, string, Exception?> _unitConversionFailed =
        LoggerMessage.Define<string, string, string>(LogLevel.Error,
            new EventId(7005, "UnitConversionFailed"),
            "Unit conversion failed (Mode={Mode}): From={FromUnit} To={ToUnit}");

    /// <summary>
    /// Extension method to log unit conversion performed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UnitConverterUsed(this ILogger logger, string category, string fromUnit, string toUnit)
    {
        // Three string arguments in a row. The compiler cannot catch a reordering, so category,
        // fromUnit and toUnit must follow the placeholder order exactly.
        _unitConverterUsed(logger, category, fromUnit, toUnit, null);
    }

    /// <summary>
    /// Extension method to log unit result copied using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UnitsCopied(this ILogger logger)
    {
        _unitsCopied(logger, null);
    }

    /// <summary>
    /// Extension method to log units swapped using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UnitsSwapped(this ILogger logger)
    {
        _unitsSwapped(logger, null);
    }

    /// <summary>
    /// Extension method to log unit category changed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UnitCategoryChanged(this ILogger logger, string category)
    {
        _unitCategoryChanged(logger, category, null);
    }

    /// <summary>
    /// Extension method to log unit converter error using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UnitConverterError(this ILogger logger, Exception ex)
    {
        _unitConverterError(logger, ex);
    }

    /// <summary>
    /// Extension method to log unit conversion failure using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UnitConversionFailed(this ILogger logger, string mode, string fromUnit, string toUnit, Exception ex)
    {
        _unitConversionFailed(logger, mode, fromUnit, toUnit, ex);
    }

    // ===== Settings and Preferences Events (8000-8099) =====

    private static readonly Action<ILogger, Exception?> _settingsOpened =
        LoggerMessage.Define(LogLevel.Debug,
            new EventId(8000, "SettingsOpened"),
            "Settings dialog opened");

    /// <summary>
    /// Only the setting key is recorded. The old and new values never appear in this event.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _settingsChanged =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(8001, "SettingsChanged"),
            "Setting changed: Key={SettingKey}");

    private static readonly Action<ILogger, Exception?> _settingsSaved =
        LoggerMessage.Define(LogLevel.Information,
            new EventId(8002, "SettingsSaved"),
            "Settings saved");

    /// <summary>
    /// The structured property keeps the bool; in the rendered text it appears as True or False.
    /// </summary>
    private static readonly Action<ILogger, bool, Exception?> _feedbackOptInChanged =
        LoggerMessage.Define<bool>(LogLevel.Information,
            new EventId(8003, "FeedbackOptInChanged"),
            "Feedback opt-in changed: Enabled={Enabled}");

    private static readonly Action<ILogger, Exception?> _settingsError =
        LoggerMessage.Define(LogLevel.Error,
            new EventId(8004, "SettingsError"),
            "Settings error");

    /// <summary>
    /// Extension method to log settings dialog opened using high-performance LoggerMessage delegate.
    /// </summary>
    public static void SettingsOpened(this ILogger logger)
    {
        _settingsOpened(logger, null);
    }

    /// <summary>
    /// Extension method to log setting changed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void SettingsChanged(this ILogger logger, string settingKey)
    {
        _settingsChanged(logger, settingKey, null);
    }

    /// <summary>
    /// Extension method to log settings saved using high-performance LoggerMessage delegate.
    /// </summary>
    public static void SettingsSaved(this ILogger logger)
    {
        _settingsSaved(logger, null);
    }

    /// <summary>
    /// Extension method to log feedback opt-in changed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FeedbackOptInChanged(this ILogger logger, bool enabled)
    {
        _feedbackOptInChanged(logger, enabled, null);
    }

    /// <summary>
    /// Extension method to log settings error using high-performance LoggerMessage delegate.
    /// </summary>
    public static void SettingsError(this ILogger logger, Exception ex)
    {
        _settingsError(logger, ex);
    }

    // ===== Update Service Events (9000-9099) =====

    private static readonly Action<ILogger, string, Exception?> _updateCheckStarted =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(9000, "UpdateCheckStarted"),
            "Update check started: CurrentVersion={CurrentVersion}");

    /// <summary>
    /// Both arguments are strings, so swapping them compiles without complaint and silently swaps
    /// Current and Available in the record. Keep current first, as in the signature.
    /// </summary>
    private static readonly Action<ILogger, string, string, Exception?> _updateAvailable =
        LoggerMessage.Define<string, string>(LogLevel.Information,
            new EventId(9001, "UpdateAvailable"),
            "Update available: Current={CurrentVersion}, Available={AvailableVersion}");

    /// <summary>
    /// The event name is UpdateNotAvailable but the text reads "Running latest version". Search on
    /// id 9002 or the name, not the wording.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _updateNotAvailable =
        LoggerMessage.Define<string>(LogLevel.Debug,
            new EventId(9002, "UpdateNotAvailable"),
            "Running latest version: Version={Version}");

    private static readonly Action<ILogger, string, Exception?> _updateDownloadStarted =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(9003, "UpdateDownloadStarted"),
            "Update download started: Version={Version}");

    private static readonly Action<ILogger, string, Exception?> _updateInstalled =
        LoggerMessage.Define<string>(LogLevel.Information,
            new EventId(9004, "UpdateInstalled"),
            "Update installed: Version={Version}");

    private static readonly Action<ILogger, Exception?> _updateError =
        LoggerMessage.Define(LogLevel.Error,
            new EventId(9005, "UpdateError"),
            "Update error");

    /// <summary>
    /// Extension method to log update check started using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UpdateCheckStarted(this ILogger logger, string currentVersion)
    {
        _updateCheckStarted(logger, currentVersion, null);
    }

    /// <summary>
    /// Extension method to log update available using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UpdateAvailable(this ILogger logger, string currentVersion, string availableVersion)
    {
        _updateAvailable(logger, currentVersion, availableVersion, null);
    }

    /// <summary>
    /// Extension method to log update not available using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UpdateNotAvailable(this ILogger logger, string version)
    {
        _updateNotAvailable(logger, version, null);
    }

    /// <summary>
    /// Extension method to log update download started using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UpdateDownloadStarted(this ILogger logger, string version)
    {
        _updateDownloadStarted(logger, version, null);
    }

    /// <summary>
    /// Extension method to log update installed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UpdateInstalled(this ILogger logger, string version)
    {
        _updateInstalled(logger, version, null);
    }

    /// <summary>
    /// Extension method to log update error using high-performance LoggerMessage delegate.
    /// </summary>
    public static void UpdateError(this ILogger logger, Exception ex)
    {
        _updateError(logger, ex);
    }

    /// <summary>
    /// The id 1200 is set explicitly. Placing the field after the update section has no effect on
    /// the id or on initialization.
    /// </summary>
    private static readonly Action<ILogger, string, Exception?> _filterUpdateFailed =
        LoggerMessage.Define<string>(LogLevel.Warning,
            new EventId(1200, "FilterUpdateFailed"),
            "Filter update failed for {ToolId}");

    /// <summary>
    /// Extension method to log filter update failed using high-performance LoggerMessage delegate.
    /// </summary>
    public static void FilterUpdateFailed(this ILogger logger, string toolId, Exception ex)
    {
        // Warning level even though an exception is attached. The exception detail goes to the
        // exception argument, and ToolId is the only property in the text.
        _filterUpdateFailed(logger, toolId, ex);
    }
}
