namespace Mimebex.XllExpress.Actipro;

/// <summary>
/// One series for <see cref="LinePlot"/>: <see cref="Y"/> against <see cref="X"/>, pairwise by index.
/// <see cref="Unit"/> is never null (empty for none).
/// </summary>
public sealed record PlotSeries(string Name, string Unit, string XName, IReadOnlyList<double> X, IReadOnlyList<double> Y)
{
    /// <summary>Whether the x-axis caption puts the name before the lowest value rather than after the highest.</summary>
    public bool XNameFirst { get; init; }

    /// <summary>Optional second set of values at the same x, drawn as dots.</summary>
    public IReadOnlyList<double>? Dots { get; init; }

    /// <summary>Legend name of <see cref="Dots"/>.</summary>
    public string? DotsName { get; init; }

    /// <summary>Optional level drawn as a line, with the band above it shaded.</summary>
    public double? Threshold { get; init; }

    public string? ThresholdLabel { get; init; }

    /// <summary>Labelled vertical marks at given x values.</summary>
    public IReadOnlyList<PlotMarker> Markers { get; init; } = [];
}

/// <summary>A labelled vertical mark on a <see cref="LinePlot"/>.</summary>
public sealed record PlotMarker(double X, string Label);
