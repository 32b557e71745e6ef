/*
 * Compile outcome; the Ok and Fail factories keep Success and Failure in step, leaving Failure
 * null on success.
 */
namespace Mimebex.Excel.Operations;

public sealed record VbaCompileResult {
    public bool Success { get; init; }
    public VbaFailure? Failure { get; init; }

    public static VbaCompileResult Ok() => new() { Success = true };
    public static VbaCompileResult Fail(VbaFailure failure) => new() {
        Success = false,
        Failure = failure
    };
}
