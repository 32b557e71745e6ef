namespace Mimebex.XllExpress.Extensibility.Ribbon;

/// <summary>
/// Severity of a ribbon validation error.
/// </summary>
public enum ValidationSeverity
{
    /// <summary>Not fatal.</summary>
    Warning,

    /// <summary>Fatal.</summary>
    Error,
}
