namespace Mimebex.Calc.Core;

/// <summary>Execution context passed to native functions.</summary>
public sealed record CalcFunctionContext
{
    public static CalcFunctionContext None { get; } = new();
    public CalcAnchor Anchor { get; init; }
    /// <summary>
    /// Defaults to None, so functions cannot be cancelled unless a caller supplies a token.
    /// </summary>
    public CancellationToken Cancellation { get; init; } = CancellationToken.None;
}
