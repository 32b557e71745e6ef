namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Severity of a validation result, ordered from least to most severe.
/// </summary>
public enum ValidationSeverity
{
    /// <summary>
    /// The value is acceptable for the model. No action required.
    /// </summary>
    Ok = 0,

    /// <summary>
    /// The value is recognized but unusual; downstream consumers should surface a
    /// caveat but the producing model still treats the value as usable.
    /// </summary>
    Warning = 1,

    /// <summary>
    /// The value is outside the model's acceptable range.
    /// </summary>
    Error = 2,
}
