/*
 * Collects conflict errors from one or more checks and answers questions about them: whether any
 * exist, which kind each is, and whether a name or sheet clash rules out overwriting.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Excel.Core;

/// <summary>Outcome of a blueprint conflict check: the list of errors, grouped by kind.</summary>
public sealed class ValidationResult
{
    public IReadOnlyList<ValidationError> Errors { get; init; } = System.Array.Empty<ValidationError>();

    public bool IsValid => Errors.Count == 0;

    public IEnumerable<ValidationError> CellConflicts => Errors.Where(e => e.Type == ValidationErrorType.CellNotEmpty);
    public IEnumerable<ValidationError> NameConflicts => Errors.Where(e => e.Type == ValidationErrorType.NameExists);
    public IEnumerable<ValidationError> SheetConflicts => Errors.Where(e => e.Type == ValidationErrorType.SheetExists);

    // Name and sheet conflicts cannot be resolved by overwriting.
    public bool BlocksOverwrite => Errors.Any(e =>
        e.Type is ValidationErrorType.NameExists or ValidationErrorType.SheetExists);

    /// <summary>
    /// Success builds a new empty result on every read instead of handing out one shared instance.
    /// </summary>
    public static ValidationResult Success => new ValidationResult { Errors = System.Array.Empty<ValidationError>() };

    public static ValidationResult WithErrors(IReadOnlyList<ValidationError> errors) => new ValidationResult { Errors = errors };

    public static ValidationResult Combine(params ValidationResult[] results)
    {
        var all = new List<ValidationError>();
        // A null array and null entries are both skipped, so Combine(null) still yields an empty,
        // valid result.
        foreach (var result in results ?? System.Array.Empty<ValidationResult>())
        {
            if (result != null) all.AddRange(result.Errors);
        }
        // An empty merge returns Success; otherwise the result wraps the merged list.
        return all.Count != 0 ? WithErrors(all) : Success;
    }
}
