using System.Collections.Generic;

namespace Mimebex.Numerics.Optimization;

/// <summary>
/// Settings for a <see cref="Minimizer"/> run.
/// </summary>
public sealed class MinimizerOptions
{
    /// <summary>What to do with a proposed point outside the bounds. The default scores it as infeasible.</summary>
    public BoundHandling BoundHandling { get; init; }

    /// <summary>
    /// The stopping tolerance on the relative spread of the simplex's scores.
    /// </summary>
    public double Tolerance { get; init; } = 1e-8;

    /// <summary>Evaluations the search may spend. The run stops there rather than after a fixed iteration count.</summary>
    public int MaximumEvaluations { get; init; } = 1000;

    /// <summary>
    /// One perturbation per dimension for the starting simplex, or <see langword="null"/>
    /// to use the conventional step of 5% of each coordinate (with the simplex-method
    /// convention that a zero coordinate is stepped by <c>0.00025</c> rather than by zero,
    /// which would collapse the simplex onto a face).
    /// </summary>
    public IReadOnlyList<double>? InitialStep { get; init; }

    /// <summary>The scale applied to a squared box violation under <see cref="BoundHandling.Penalty"/>.</summary>
    public double BoxPenaltyWeight { get; init; } = 1e6;

    /// <summary>Options with the conventional defaults.</summary>
    public static MinimizerOptions Default => new();
}
