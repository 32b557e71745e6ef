/*
 * Collects the validation findings from parsing a blueprint and filters them by severity. Success
 * is one shared instance over an empty list, so it reports no errors and no warnings.
 */
namespace Mimebex.Excel.Blueprints.Core;

public sealed record BlueprintParseError(BlueprintValidationRule Rule, BlueprintValidationSeverity Severity, string Message);

public sealed class BlueprintParseResult
{
    public static BlueprintParseResult Success { get; } = new BlueprintParseResult([]);

    public BlueprintParseResult(IReadOnlyList<BlueprintParseError> items) => All = items;

    public IReadOnlyList<BlueprintParseError> All { get; }
    public bool HasErrors => All.Any(e => e.Severity == BlueprintValidationSeverity.Error);
    public bool HasWarnings => All.Any(e => e.Severity == BlueprintValidationSeverity.Warning);

    public IEnumerable<BlueprintParseError> Errors => All.Where(e => e.Severity == BlueprintValidationSeverity.Error);
    public IEnumerable<BlueprintParseError> Warnings => All.Where(e => e.Severity == BlueprintValidationSeverity.Warning);

    /// <summary>
    /// The messages are copied into a new list on each read, while Errors and Warnings re-filter
    /// All every time they are enumerated.
    /// </summary>
    public IReadOnlyList<string> ErrorMessages => Errors.Select(e => e.Message).ToList();
}
