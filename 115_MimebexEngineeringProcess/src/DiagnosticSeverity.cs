namespace Mimebex.Engineering.Process;

/// <summary>
/// How seriously a validation diagnostic is to be taken. Solving is blocked by an
/// <see cref="Error"/>; <see cref="Warning"/> and <see cref="Information"/> are
/// advisory and do not stop a solve.
/// </summary>
public enum DiagnosticSeverity
    {
    /// <summary>
    /// The values rise with severity, so a larger value is more serious.
    /// </summary>
    Information = 0,
    Warning = 1,
    Error = 2,
    }
