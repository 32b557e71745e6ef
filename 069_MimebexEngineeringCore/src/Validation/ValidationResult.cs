namespace Mimebex.Engineering.Core.Validation;

/// <summary>
/// Outcome of a non-throwing validation check. <see cref="Severity"/> escalates
/// through <see cref="ValidationSeverity.Ok"/> →
/// <see cref="ValidationSeverity.Warning"/> → <see cref="ValidationSeverity.Error"/>.
/// </summary>
public readonly struct ValidationResult
{
    public ValidationSeverity Severity { get; }
    public string? Message { get; }

    public bool IsValid => Severity != ValidationSeverity.Error;
    public bool IsTypical => Severity == ValidationSeverity.Ok;

    private ValidationResult(ValidationSeverity severity, string? message)
    {
        Severity = severity;
        Message = message;
    }

    public static ValidationResult Ok() => new(ValidationSeverity.Ok, null);
    public static ValidationResult Warning(string message) => new(ValidationSeverity.Warning, message);
    public static ValidationResult Error(string message) => new(ValidationSeverity.Error, message);
}
