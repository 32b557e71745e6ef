namespace Mimebex.Engineering.PTA.FieldMatch;

/// <summary>The outcome of a least-squares regression over the source modules' parameters.</summary>
/// <param name="Parameters">The regression parameters, in the order the objective receives them.</param>
/// <param name="Optimized">The optimised value of each parameter, in the same order.</param>
/// <param name="InitialObjective">The objective value at the starting point.</param>
/// <param name="FinalObjective">The objective value at the optimised point.</param>
/// <param name="Evaluations">How many times the objective was evaluated.</param>
/// <param name="Excursions">Each bounded parameter's starting and optimised values, so a parameter that settled against its
/// bound is visible rather than silently reported as a fit.</param>
/// <param name="Converged">Whether the search stopped because the objective settled, rather than because it ran out of
/// evaluations. A regression which did not converge has not found the minimum.</param>
public sealed record RegressionResult(
    IReadOnlyList<RegressionParameter> Parameters,
    IReadOnlyList<double> Optimized,
    double InitialObjective,
    double FinalObjective,
    int Evaluations,
    IReadOnlyList<BoundExcursion> Excursions,
    bool Converged)
{
    /// <summary><see langword="true"/> when the optimised objective is no worse than the starting one.</summary>
    public bool Improved => FinalObjective <= InitialObjective;

    /// <summary>The optimised value of a parameter, by name.</summary>
    /// <exception cref="ArgumentException">No parameter has that name.</exception>
    public double ValueOf(string parameter)
    {
        // Parameters and Optimized are parallel lists, so the value for the parameter at index i
        // is Optimized[i]. The first name that matches wins.
        for (int i = 0; i < Parameters.Count; i++)
        {
            // The comparison is ordinal and case-sensitive, the same comparison RegressionSetup
            // uses to reject repeats, so "Skin" and "skin" are distinct parameters.
            if (string.Equals(Parameters[i].Name, parameter, StringComparison.Ordinal))
                return Optimized[i];
        }

        // An unknown name throws rather than returning NaN, so a misspelt parameter cannot pass as
        // an unfitted value.
        throw new ArgumentException($"No regression parameter named '{parameter}'.", nameof(parameter));
    }
}

/// <summary>
/// The objective a regression minimises and the parameters it tunes.
/// </summary>
/// <remarks>
/// An optimiser needs only the objective, the starting values and the bounds, so this type states those and leaves the
/// choice of method to the caller.
/// </remarks>
public sealed class RegressionSetup
{
    /// <summary>The parameters to tune, in the order their values reach <see cref="Objective"/>.</summary>
    public IReadOnlyList<RegressionParameter> Parameters { get; }

    /// <summary>The objective to minimise, given the parameter values in <see cref="Parameters"/> order.</summary>
    public Func<IReadOnlyList<double>, double> Objective { get; }

    /// <summary>Creates the setup.</summary>
    /// <param name="parameters">The parameters to tune.</param>
    /// <param name="objective">The objective, given the parameter values in declaration order.</param>
    /// <exception cref="ArgumentException"><paramref name="parameters"/> is empty, or names a parameter twice: Optimized is
    /// parallel to it and ValueOf looks a value up by name, so a repeated name would silently shadow one of the values.</exception>
    public RegressionSetup(IReadOnlyList<RegressionParameter> parameters, Func<IReadOnlyList<double>, double> objective)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(objective);
        // With no parameters there would be nothing to tune and the objective would only ever
        // receive an empty list.
        if (parameters.Count == 0)
            throw new ArgumentException("A regression needs at least one parameter to tune.", nameof(parameters));

        // Only the first repeated name is reported. Groups come out in order of first appearance,
        // so this is the earliest parameter declared twice.
        var repeated = parameters.GroupBy(p => p.Name, StringComparer.Ordinal).FirstOrDefault(g => g.Count() > 1);
        if (repeated is not null)
            throw new ArgumentException($"Regression parameter '{repeated.Key}' is declared more than once.", nameof(parameters));

        Parameters = parameters;
        Objective = objective;
    }
}
