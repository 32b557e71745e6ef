namespace Mimebex.ModuleExpress.Exceptions;

/// <summary>
/// Exception thrown when a module fails during initialization.
/// </summary>
public class ModuleInitializeException : ModularityException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModuleInitializeException"/> class.
    /// </summary>
    /// <param name="moduleName">The name of the module that failed to initialize.</param>
    /// <param name="innerException">The exception that caused the failure.</param>
    public ModuleInitializeException(string moduleName, Exception innerException)
        : base(moduleName, $"Module '{moduleName}' failed to initialize.", innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ModuleInitializeException"/> class with a specific message.
    /// </summary>
    /// <param name="moduleName">The name of the module that failed to initialize.</param>
    /// <param name="message">The error message.</param>
    /// <param name="innerException">The exception that caused the failure.</param>
    public ModuleInitializeException(string moduleName, string message, Exception innerException)
        : base(moduleName, $"Module '{moduleName}' failed to initialize: {message}", innerException)
    {
    }
}
