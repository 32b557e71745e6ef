namespace Mimebex.Engineering.PTA.FieldMatch;

/// <summary>
/// Quantitative agreement between a model and a well-test observation set.
/// </summary>
public sealed class ComparisonResult
{
    /// <summary>Every matched point's difference, in observation order.</summary>
    public IReadOnlyList<Residual> Residuals { get; }

    /// <summary>Observations that had no corresponding model trace.</summary>
    public IReadOnlyList<UnmatchedObservation> Unmatched { get; }

    /// <summary>
    /// Σ w·r², with <c>r</c> the relative residual (absolute wherever
    /// the observation is zero).
    /// </summary>
    public double WeightedObjective { get; }

    /// <summary>Matched-point count across all properties.</summary>
    public int MatchedCount => Residuals.Count;

    /// <summary>Create a result.</summary>
    public ComparisonResult(
        IReadOnlyList<Residual> residuals,
        IReadOnlyList<UnmatchedObservation> unmatched)
    {
        Residuals = residuals ?? throw new ArgumentNullException(nameof(residuals));
        Unmatched = unmatched ?? throw new ArgumentNullException(nameof(unmatched));
        // An empty residual list gives an objective of 0.
        double objective = 0.0;
        foreach (Residual residual in residuals)
        {
            // At a zero observation the absolute residual replaces the relative one, as the
            // summary states.
            double measured = residual.Measured == 0.0 ? residual.Absolute : residual.Relative;
            objective += residual.Weight * measured * measured;
        }
        WeightedObjective = objective;
    }

    /// <summary>The residuals for a single property, in observation order.</summary>
    public IReadOnlyList<Residual> For(string property)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(property);
        // Match is ordinal and case-sensitive, and the result is a fresh array.
        return Residuals.Where(r => string.Equals(r.Property, property, StringComparison.Ordinal)).ToArray();
    }
}
