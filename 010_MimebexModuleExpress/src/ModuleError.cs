namespace Mimebex.ModuleExpress;

/// <summary>
/// Represents an error that occurred during module lifecycle processing.
/// </summary>
/// <param name="ModuleId">The unique identifier of the module that failed.</param>
/// <param name="Phase">The lifecycle phase when the error occurred.</param>
/// <param name="Exception">The exception that was thrown.</param>
/// <param name="Message">A human-readable error message.</param>
public record ModuleError(
    string ModuleId,
    ModuleLifecyclePhase Phase,
    Exception Exception,
    string Message)
{
    /// <summary>
    /// Creates a ModuleError with a formatted message.
    /// </summary>
    public ModuleError(string moduleId, ModuleLifecyclePhase phase, Exception exception)
        : this(
            moduleId,
            phase,
            exception,
            $"Error in {phase} for module {moduleId}: {exception.Message}")
    {
    }
}
