using Serilog;
namespace Mimebex.Logging
{
    public static class StructuralLoggingFramework
    {
        /// <summary>
        /// Writes at Information level so user actions reach the Application Insights sink, which
        /// drops lower levels.
        /// </summary>
        public static void LogEvent(this ILogger logger, LogEvent eventType, string eventParameter)
        {
            logger.Information("Event: {EventType}, EventParameter: {EventParameter}", eventType, eventParameter);
        }
    }

    /// <summary>
    /// User action kinds; the enum name is stored as EventType.
    /// </summary>
    public enum LogEvent
    {
        ClickFunction, //parameter should be name of joinery function
        InsertSnippet, //parameter should be name of joinery snippet
        ClickButton, //parameter should be name of joinery button
        GatePoint //parameter should be name of the gate point
    }
}
