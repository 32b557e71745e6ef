namespace Mimebex.Excel.Operations;

/// <summary>Result of running a single Macro against an open workbook.</summary>
public record VbaRunResult(bool Success, object? Result, string? Error)
{
    /// <summary>
    /// Structured <see cref="VbaFailure"/> classifying what went wrong,
    /// when known. Null for the success path.
    /// </summary>
    public VbaFailure? Failure { get; init; }

    /// <summary>
    /// Empty by default, so enumerating needs no null check.
    /// </summary>
    public IReadOnlyList<string> Notes { get; init; } = [];

    public static VbaRunResult Ok(object? result) => new(true, result, null);
    public static VbaRunResult Fail(string error) => new(false, null, error);
    /// <summary>
    /// Copies failure.Message into Error, so callers reading only Error still see it.
    /// </summary>
    public static VbaRunResult Fail(VbaFailure failure) => new(
        false,
        null,
        failure.Message)
    {
        Failure = failure,
    };
}
