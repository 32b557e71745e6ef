namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// An Energy stream fed at a unit's Energy inlet (a pump shaft, a compressor shaft).
/// </summary>
public sealed class EnergyFeed
{
	/// <summary>An energy feed.</summary>
	/// <param name="port">The inlet the stream feeds.</param>
	/// <param name="stream">The energy rate.</param>
	public EnergyFeed(PortAddress port, EnergyStream stream)
	{
		ArgumentNullException.ThrowIfNull(port);
		ArgumentNullException.ThrowIfNull(stream);

		// Null for either argument throws before any property is set, so a feed always has both a
		// port and a stream.
		this.Port = port;
		Stream = stream;
	}

	/// <summary>The inlet the stream feeds.</summary>
	public PortAddress Port { get; }

	/// <summary>The energy rate.</summary>
	public EnergyStream Stream { get; }
}
