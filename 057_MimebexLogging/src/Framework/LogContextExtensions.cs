/*
 * Wraps ILogger.BeginScope in typed helpers, each opening a scope that carries one or two fixed
 * property names, such as SessionId, or LicenseType with LicenseStatus. Callers keep the returned
 * IDisposable and dispose it, typically with using, to end the scope.
 */
using Microsoft.Extensions.Logging;

namespace Mimebex.Logging.Framework;

/// <summary>
/// 任意でカスタム列を出したい時に使う型付きヘルパ。
/// </summary>
public static class LogContextExtensions
{
    /// <summary>
    /// The SessionId key matches the {SessionId} token in the default file output template, so a
    /// provider that turns dictionary scopes into properties can fill that column.
    /// </summary>
    public static IDisposable BeginSessionScope(this ILogger logger, string sessionId)
        => logger.BeginScope(new Dictionary<string, object?> { ["SessionId"] = sessionId })!;

    public static IDisposable BeginUserScope(this ILogger logger, string userId)
        => logger.BeginScope(new Dictionary<string, object?> { ["UserId"] = userId })!;

    public static IDisposable BeginOperationScope(this ILogger logger, string operationName)
        => logger.BeginScope(new Dictionary<string, object?> { ["Operation"] = operationName })!;

    public static IDisposable BeginCorrelationScope(this ILogger logger, string correlationId)
        => logger.BeginScope(new Dictionary<string, object?> { ["CorrelationId"] = correlationId })!;

    /// <summary>
    /// Both entries sit in one scope, so they open together and close with a single Dispose.
    /// </summary>
    public static IDisposable BeginLicenseScope(this ILogger logger, string licenseType, string status)
        => logger.BeginScope(new Dictionary<string, object?>
        {
            ["LicenseType"] = licenseType,
            ["LicenseStatus"] = status,
        })!;

    public static IDisposable BeginUdfScope(this ILogger logger, string category)
        => logger.BeginScope(new Dictionary<string, object?> { ["UdfCategory"] = category })!;

    public static IDisposable BeginFileOperationScope(this ILogger logger, string fileType)
        => logger.BeginScope(new Dictionary<string, object?> { ["FileType"] = fileType })!;

    public static IDisposable BeginUnitConverterScope(this ILogger logger, string category)
        => logger.BeginScope(new Dictionary<string, object?> { ["UnitCategory"] = category })!;
}
