namespace Mimebex.Cmg.Io.Sr3;

/// <summary>
/// One category's data block, parallel to <see cref="Sr3File"/>.<see cref="Sr3File.MasterTimeTable"/>.
/// </summary>
/// <param name="category">Which category this block holds.</param>
/// <param name="origins">Origin keys in file order.</param>
/// <param name="timeSteps">Time steps of this category.</param>
/// <param name="series">Every time-varying variable of this category.</param>
public sealed class Sr3CategorySeries(
	Sr3Category category,
	System.Collections.Generic.IReadOnlyList<string> origins,
	System.Collections.Generic.IReadOnlyList<Mimebex.Cmg.Io.Sr3.Sr3TimeStep> timeSteps,
	System.Collections.Generic.IReadOnlyList<Mimebex.Cmg.Io.Sr3.Sr3TimeSeries> series)
{
	/// <summary>Which category this block holds.</summary>
	public Sr3Category Category { get; } = category;
	/// <summary>Origin keys in file order.</summary>
	public System.Collections.Generic.IReadOnlyList<string> Origins { get; } = origins;
	/// <summary>Time steps of this category.</summary>
	public System.Collections.Generic.IReadOnlyList<Mimebex.Cmg.Io.Sr3.Sr3TimeStep> TimeSteps { get; } = timeSteps;
	/// <summary>Every time-varying variable of this category.</summary>
	public System.Collections.Generic.IReadOnlyList<Mimebex.Cmg.Io.Sr3.Sr3TimeSeries> Series { get; } = series;
}
