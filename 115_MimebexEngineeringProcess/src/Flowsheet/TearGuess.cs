namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>An initial answer for a named tear stream.</summary>
/// <remarks>
/// The store is edge-keyed: a guess names its tear by the edge the link compiled to.
/// </remarks>
public sealed class TearGuess
{
    /// <summary>
    /// The edge name must match the compiled edge's name ordinally, because the session keys
    /// guesses by it. A later guess for the same edge replaces an earlier one.
    /// </summary>
    public TearGuess(string edge, MaterialStream stream)
    {
        if (string.IsNullOrWhiteSpace(edge))
        {
            throw new ArgumentException("A tear guess needs an edge name.", nameof(edge));
        }
        ArgumentNullException.ThrowIfNull(stream, nameof(stream));
        Edge = edge;
        Stream = stream;
    }

    public string Edge { get; }
    public MaterialStream Stream { get; }
}
