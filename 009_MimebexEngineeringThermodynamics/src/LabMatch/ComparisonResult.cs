using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>
/// The model evaluated against the data, residual by residual.
/// </summary>
public sealed class ComparisonResult
{
    /// <summary>Residuals for matched measurements, in input order.</summary>
    public IReadOnlyList<Residual> Residuals { get; }

    /// <summary>Observations the model could not evaluate.</summary>
    public IReadOnlyList<UnmatchedObservation> Unmatched { get; }

    /// <summary>Σ weightᵢ · residualᵢ², the value a fit minimizes.</summary>
    public double WeightedObjective { get; }

    /// <summary>How many residuals were computed.</summary>
    public int MatchedCount => Residuals.Count;

    public ComparisonResult(
        IReadOnlyList<Residual> residuals,
        IReadOnlyList<UnmatchedObservation> unmatched)
    {
        // The lists are stored as passed, and the objective is computed once here.
        Residuals = residuals ?? throw new ArgumentNullException(nameof(residuals));
        Unmatched = unmatched ?? throw new ArgumentNullException(nameof(unmatched));

        double objective = 0.0;
        foreach (Residual residual in residuals)
        {
            // A zero measurement uses the absolute residual, since a relative error against zero
            // has no meaning. Example: weight 2 and relative 0.05 add 2·0.0025 = 0.005.
            double value = residual.Measured == 0.0 ? residual.Absolute : residual.Relative;
            objective += residual.Weight * value * value;
        }
        WeightedObjective = objective;
    }

    /// <summary>The residuals for one property, in input order.</summary>
    public IReadOnlyList<Residual> For(string property)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(property, nameof(property));
        // The match is ordinal and case-sensitive, and ToArray returns a snapshot in input order.
        return Residuals.Where(r => string.Equals(r.Property, property, StringComparison.Ordinal)).ToArray();
    }
}
