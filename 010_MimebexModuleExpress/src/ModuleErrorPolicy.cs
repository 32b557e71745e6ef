namespace Mimebex.ModuleExpress;

/// <summary>
/// Defines the behavior when a module error occurs during processing.
/// </summary>
public enum ModuleErrorPolicy
{
    /// <summary>
    /// Stop processing and throw an exception immediately when encountering the first error.
    /// </summary>
    FailFast,

    /// <summary>
    /// Continue processing other modules and collect all errors.
    /// </summary>
    ContinueAndCollect
}
