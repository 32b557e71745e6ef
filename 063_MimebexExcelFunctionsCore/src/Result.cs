using System.Text.Json.Serialization;

namespace Mimebex.Operations.Core;

/// <summary>
/// Outcome of a service operation: the value on success, or an error message (with an optional
/// machine-readable code and the exception behind it) on failure.
/// </summary>
public sealed record Result<T>
{
    public bool Success { get; private init; }
    public T? Value { get; private init; }
    public string? Error { get; private init; }
    public string? ErrorCode { get; init; }

    [JsonIgnore]
    public Exception? Exception { get; init; }

    public static Result<T> Ok(T value) => new() { Success = true, Value = value };

    public static Result<T> Fail(string error, Exception? exception = null) =>
        new() { Success = false, Error = error, Exception = exception };
}
