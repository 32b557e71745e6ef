namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>The outcome of a <see cref="Regression"/>.</summary>
/// <param name="Parameters">The parameter directions, in tuning order.</param>
/// <param name="Optimized">The optimal value of each parameter.</param>
/// <param name="InitialObjective">The objective at the starting point.</param>
/// <param name="FinalObjective">The objective at the optimum.</param>
/// <param name="Evaluations">How many times the objective was computed.</param>
/// <param name="Excursions">Parameters pinned against a search bound.</param>
/// <param name="Converged">Whether the optimizer reached its termination
/// criterion rather than an evaluation limit.</param>
public sealed record RegressionResult(
    IReadOnlyList<RegressionParameter> Parameters,
    IReadOnlyList<double> Optimized,
    double InitialObjective,
    double FinalObjective,
    int Evaluations,
    IReadOnlyList<BoundExcursion> Excursions,
    bool Converged)
{
    /// <summary>True when the fit is no worse than the starting guess.</summary>
    public bool Improved => FinalObjective <= InitialObjective;

    /// <summary>The fitted value of the named parameter.</summary>
    public double ValueOf(string parameter)
    {
        // Optimized is read at the same index as Parameters, so the two lists must match in length
        // and order. With duplicate names, the first one wins.
        for (int i = 0; i < Parameters.Count; i++)
        {
            // Ordinal, so names match case-sensitively. This is the same rule RegressionSetup uses
            // to reject duplicates.
            if (string.Equals(Parameters[i].Name, parameter, StringComparison.Ordinal))
                return Optimized[i];
        }

        throw new ArgumentException($"No regression parameter named '{parameter}'.",
            nameof(parameter));
    }
}
