using Microsoft.Extensions.Logging;

namespace Mimebex.Logging.Framework
{
    /// <summary>
    /// Observability extensions for recording the startup <see cref="ExcelSessionInfo"/>
    /// through the standard <see cref="ILogger"/> so logging, AI telemetry, and OTel
    /// all receive the same event.
    /// </summary>
    public static class SessionLoggerExtensions
    {
        /// <summary>
        /// Logs the one-time session context captured at add-in startup.
        /// </summary>
        public static void AddInSessionStarted(this ILogger logger, ExcelSessionInfo info)
        {
            // The named placeholders become structured properties and are matched to the arguments
            // by position, not by name. Event 1014 falls in the 1000-1199 range, so this record is
            // turned into a custom event named "AddInSessionStarted".
            logger.LogInformation(
                new EventId(LogEvents.AddInSessionStarted, "AddInSessionStarted"),
                "Session started: Excel {ExcelVersion} build {ExcelBuild} {Bitness}, UI language {UiLanguage}, decimal '{DecimalSeparator}', list '{ListSeparator}', system separators {UseSystemSeparators}, culture {Culture}, missing functions {MissingFunctions}",
                info.ExcelVersion,
                info.ExcelBuild,
                info.Bitness,
                info.UiLanguage,
                info.DecimalSeparator,
                info.ListSeparator,
                info.UseSystemSeparators,
                info.Culture,
                info.MissingFunctions);
        }
    }
}
