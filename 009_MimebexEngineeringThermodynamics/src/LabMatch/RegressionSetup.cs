namespace Mimebex.Engineering.Thermodynamics.LabMatch;

/// <summary>What a regression tunes and what it measures.</summary>
/// <remarks>
/// The objective is a delegate because the regression must re-run a
/// whole study -- a lab match, a PT flash -- for every candidate set of
/// parameter values.
/// </remarks>
public sealed class RegressionSetup
{
    public RegressionSetup(
        IReadOnlyList<RegressionParameter> parameters,
        Func<IReadOnlyList<double>, double> objective)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(objective);

        if (parameters.Count == 0)
        {
            throw new ArgumentException(
                "A regression needs at least one parameter to tune.", nameof(parameters));
        }

        // Ordinal, so names differing only in case count as distinct. A repeat is rejected because
        // ValueOf returns the first match and would never reach it.
        var repeated = parameters.GroupBy(p => p.Name, StringComparer.Ordinal)
            .FirstOrDefault(g => g.Count() > 1);
        if (repeated is not null)
        {
            throw new ArgumentException(
                $"Regression parameter '{repeated.Key}' is declared more than once.",
                nameof(parameters));
        }

        // Stored as given. Its order fixes each parameter's index in the objective's argument.
        Parameters = parameters;
        Objective = objective;
    }

    /// <summary>The knobs, in the order the objective is called with.</summary>
    public IReadOnlyList<RegressionParameter> Parameters { get; }

    /// <summary>Scores a point; lower is better.</summary>
    public Func<IReadOnlyList<double>, double> Objective { get; }
}
