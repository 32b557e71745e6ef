namespace Mimebex.ModuleExpress.Exceptions;

/// <summary>
/// Base exception for all modularity-related errors.
/// </summary>
public class ModularityException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ModularityException"/> class.
    /// </summary>
    public ModularityException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ModularityException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public ModularityException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ModularityException"/> class with a specified module name and error message.
    /// </summary>
    /// <param name="moduleName">The name of the module related to the error.</param>
    /// <param name="message">The message that describes the error.</param>
    public ModularityException(string moduleName, string message)
        : base(message)
    {
        // Only the constructors taking moduleName set ModuleName; the others leave it null, so
        // handlers must check before use.
        ModuleName = moduleName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ModularityException"/> class with a specified error message and inner exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public ModularityException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ModularityException"/> class with a specified module name, error message, and inner exception.
    /// </summary>
    /// <param name="moduleName">The name of the module related to the error.</param>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public ModularityException(string moduleName, string message, Exception innerException)
        : base(message, innerException)
    {
        // What ModuleName points at depends on the subclass. ModuleNotFoundException passes the
        // missing module, ModuleDependencyDisabledException the enabled dependent, and
        // ModuleInitializeException the module that failed.
        ModuleName = moduleName;
    }

    /// <summary>
    /// Gets the name of the module related to the exception, if available.
    /// </summary>
    public string? ModuleName { get; }
}
