namespace Mimebex.Numerics.Statistics;

/// <summary>
/// Selects between central and forward finite-difference approximations.
/// </summary>
public enum DifferenceKind
{
    /// <summary>Symmetric central difference: <c>F(x+h) - F(x-h)</c> divided by <c>2h</c>.</summary>
    Central,

    /// <summary>One-sided forward difference: <c>F(x+h) - F(x)</c> divided by <c>h</c>. Backward-compatibility only.</summary>
    Forward,
}
