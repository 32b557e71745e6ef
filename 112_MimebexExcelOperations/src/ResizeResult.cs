/*
 * Holds a success flag plus optional message and error texts.
 */
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

public record ResizeResult : IReportsError {
    public bool Success { get; init; }
    public string? Message { get; init; }
    public string? Error { get; init; }
}
