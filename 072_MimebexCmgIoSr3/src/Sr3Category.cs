namespace Mimebex.Cmg.Io.Sr3;

/// <summary>
/// The time-series categories of an SR3 file, one group each under <c>TimeSeries</c>.
/// </summary>
public enum Sr3Category
{
    Wells,
    Groups,
    Sectors,
    Layers,
}
