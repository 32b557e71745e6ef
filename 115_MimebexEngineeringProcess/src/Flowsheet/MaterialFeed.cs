namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// A material already crossed out of a block into a <see cref="Flowsheet"/>: the port the stream
/// arrives on and the stream itself.
/// </summary>
/// <remarks>
/// A block returns these from <see cref="ConnectedBlock.BuildFlowsheet"/>, and also as the sources of a
/// block that is solved on its own. One shape for both keeps the seed a single path rather than two.
/// </remarks>
public sealed class MaterialFeed
{
    /// <param name="port">The port the stream appears on inside the flowsheet.</param>
    /// <param name="stream">The material arriving there.</param>
    public MaterialFeed(PortAddress port, MaterialStream stream)
    {
        // Both parts are required, so code that receives a feed can read Port and Stream without
        // checking either for null.
        ArgumentNullException.ThrowIfNull(port);
        ArgumentNullException.ThrowIfNull(stream);
        Port = port;
        Stream = stream;
    }

    /// <summary>The port the stream appears on inside the flowsheet.</summary>
    public PortAddress Port { get; }

    /// <summary>The material arriving there.</summary>
    public MaterialStream Stream { get; }
}
