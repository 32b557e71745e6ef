namespace Mimebex.Excel.Lambdas.Core;

/// <summary>
/// A lambda validation problem.
/// </summary>
/// <param name="Rule">The validation category for this error.</param>
/// <param name="Severity">
/// Whether the entry is an error (<see cref="LambdaValidationSeverity.Error"/>)
/// or is advisory only (<see cref="LambdaValidationSeverity.Warning"/>).
/// </param>
/// <param name="Message">Human-readable description of the problem.</param>
public sealed record LambdaParseError(
    LambdaValidationRule Rule,
    LambdaValidationSeverity Severity,
    string Message);

/// <summary>
/// Aggregated validation result.
/// </summary>
/// <param name="items">Errors and warnings collected during validation; may be empty when nothing was found.</param>
public sealed class LambdaParseResult(IReadOnlyList<LambdaParseError> items)
{
    /// <summary>Every error and warning found, in validation order.</summary>
    public IReadOnlyList<LambdaParseError> All { get; } = items;
    /// <summary>True if any error-level issues exist. Warnings are excluded.</summary>
    public bool HasErrors => All.Any(e => e.Severity == LambdaValidationSeverity.Error);
    /// <summary>True if any warning-level issues exist. Errors are excluded.</summary>
    public bool HasWarnings => All.Any(e => e.Severity == LambdaValidationSeverity.Warning);
    /// <summary>All error-level entries, for display or logging.</summary>
    public IEnumerable<LambdaParseError> Errors => All.Where(e => e.Severity == LambdaValidationSeverity.Error);
    /// <summary>All warning-level entries.</summary>
    public IEnumerable<LambdaParseError> Warnings => All.Where(e => e.Severity == LambdaValidationSeverity.Warning);
    /// <summary>Convenience projection of <see cref="Errors"/> to human-readable strings for logging.</summary>
    public IReadOnlyList<string> ErrorMessages => Errors.Select(e => e.Message).ToList();
    /// <summary>A result with no errors or warnings.</summary>
    public static LambdaParseResult Success { get; } = new([]);
}
