using System.Runtime.CompilerServices;

namespace Mimebex.Engineering.PTA.FieldMatch;

/// <summary>Thrown when a regression has no measured value to match.</summary>
public sealed class NoMeasuredDataException() : InvalidOperationException(
    "A regression needs at least one measured value to match. Every candidate scores identically " +
    "against an empty gauge table, so the run would report its starting point as optimal.");

/// <summary>One timestamped measured value. <see cref="Weight"/> defaults to 1.0 and is applied
/// when the match statistics are summarized, so per-gauge confidence works without rebuilding arrays.</summary>
public abstract record Observation
{
    /// <summary>
    /// An observation built without setting Weight keeps this value, so an unweighted table counts
    /// every reading once.
    /// </summary>
    private double _weight = 1;

    public double Weight
    {
        get => _weight;
        init
        {
            // Zero is allowed and silences a reading while leaving it in the table. A negative
            // weight would turn mismatch into reward for a minimizing search. NaN fails the finite
            // test.
            if (!double.IsFinite(value) || value < 0)
                throw new ArgumentOutOfRangeException(
                    nameof(Weight), value, "Observation weight must be finite and non-negative.");
            _weight = value;
        }
    }
}

/// <summary>
/// Both values are optional, so one record can feed the pressure-change comparison, the
/// absolute-pressure comparison, both or neither. Each comparison skips a record whose value for it
/// is null.
/// </summary>
public sealed record PressureObservation(
    double TimeHours, double? DeltaP = null, double? AbsolutePressure = null)
    : Observation;

public sealed record RateObservation(double TimeHours, double? Rate = null)
    : Observation;

/// <summary>Runs bounded parameter regressions against measured data.</summary>
public static class Regression
{
    /// <summary>Ranks candidate parameters by the weighted match produced by
    /// <paramref name="compare"/>, keeping every parameter inside its bounds.</summary>
    /// <remarks>
    /// <paramref name="compare"/> is the seam a regression runs through: hand it a function that
    /// matches one candidate and the search is indifferent to what is behind it. The weighted
    /// objectives of the comparisons it returns are summed.
    /// </remarks>
    /// <exception cref="ArgumentOutOfRangeException">The options carry a non-positive evaluation
    /// budget or a non-positive tolerance. Neither is a usable search, and neither needs an
    /// optimizer run to discover.</exception>
    /// <exception cref="NoMeasuredDataException">Not one of the observations being matched carries
    /// a value, so the run would "optimize" a table it never read.</exception>
    public static RegressionResult RunAgainst(
        IReadOnlyList<RegressionParameter> parameters,
        Func<IReadOnlyList<double>, IReadOnlyList<ComparisonResult>> compare,
        RegressionOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(parameters);
        ArgumentNullException.ThrowIfNull(compare);

        // The search minimizes the summed weighted objective of every comparison; lower is better.
        var setup = new RegressionSetup(
            parameters,
            candidate => compare(candidate).Sum(c => c.WeightedObjective));

        // A run with no matched measurement at the starting point is refused before the search starts.
        if (compare(parameters.Select(p => p.Initial).ToArray()).Sum(c => c.MatchedCount) == 0)
            throw new NoMeasuredDataException();

        // The preflight call above runs before Run checks the options. Bad options therefore still
        // cost one comparison, and an empty table is reported before them.
        return Run(setup, options);
    }

    /// <summary>Ranks candidate parameters by the weighted match they produce.</summary>
    /// <exception cref="ArgumentOutOfRangeException">The options carry a non-positive evaluation
    /// budget or a non-positive tolerance.</exception>
    public static RegressionResult Run(
        RegressionSetup setup,
        RegressionOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(setup);
        // default(RegressionOptions) does not run the constructor and arrives with a zero budget,
        // which the next check refuses. Only null options fall back to the defaults.
        RegressionOptions resolved = options ?? RegressionOptions.Default;
        if (resolved.MaximumEvaluations <= 0)
            throw new ArgumentOutOfRangeException(
                nameof(options), resolved.MaximumEvaluations,
                "MaximumEvaluations must be positive. Use RegressionOptions.Default or set it explicitly; " +
                "default(RegressionOptions) leaves it at zero.");
        // NaN fails the finite test, so it is refused along with zero and negative values.
        if (!double.IsFinite(resolved.Tolerance) || resolved.Tolerance <= 0)
            throw new ArgumentOutOfRangeException(
                nameof(options), resolved.Tolerance, "Tolerance must be finite and positive.");

        var parameters = setup.Parameters;
        // The arrays follow parameter order. Each excursion's dimension is mapped back to a
        // parameter by that same order.
        var initial = parameters.Select(p => p.Initial).ToArray();
        var lower = parameters.Select(p => p.Lower).ToArray();
        // Example of the step below: bounds 10 and 500 give an initial step of 49. Bounds 0 and
        // 1e-9 would give 1e-10, which is raised to 1e-9.
        var upper = parameters.Select(p => p.Upper).ToArray();

        // The initial step is a tenth of each parameter's range, never below 1e-9.
        var span = parameters.Select(p => Math.Max((p.Upper - p.Lower) * 0.1, 1e-9)).ToArray();

        // This evaluation happens outside the minimizer, so it cannot be among the evaluations the
        // minimizer reports.
        double startObjective = setup.Objective(initial);
        var result = Mimebex.Numerics.Optimization.Minimizer.Minimize(
            candidate => setup.Objective(candidate),
            initial,
            lower,
            upper,
            new Mimebex.Numerics.Optimization.MinimizerOptions
            {
                Tolerance = resolved.Tolerance,
                MaximumEvaluations = resolved.MaximumEvaluations,
                // Bounds are enforced inside the search, at every probe it makes: a probe outside
                // the box is scored infeasible and never reaches the objective.
                BoundHandling = Mimebex.Numerics.Optimization.BoundHandling.Infeasible,
                InitialStep = span,
            });

        var wentOut = new BoundExcursion[result.Excursions.Count];
        for (int i = 0; i < result.Excursions.Count; i++)
        {
            var e = result.Excursions[i];
            wentOut[i] = new BoundExcursion(parameters[e.Dimension].Name, e.Proposed, e.Lower, e.Upper);
        }

        // The final objective is evaluated again at the returned point, so start and end values
        // come from the same caller-supplied function.
        return new RegressionResult(
            parameters,
            result.Point,
            startObjective,
            setup.Objective(result.Point),
            result.Evaluations,
            wentOut,
            result.Converged);
    }
}

/// <summary>How the search ends: an evaluation budget and a convergence tolerance.</summary>
public readonly record struct RegressionOptions
{
    /// <summary>Defaults: a 2000-evaluation budget and a <c>1e-4</c> convergence tolerance.</summary>
    public RegressionOptions()
    {
        // These defaults apply only through this constructor or Default.
        MaximumEvaluations = 2000;
        Tolerance = 1e-4;
    }

    /// <summary>Objective-function evaluation budget.</summary>
    public int MaximumEvaluations { get; init; }

    /// <summary>Convergence tolerance.</summary>
    public double Tolerance { get; init; }

    /// <summary>Defaults: a 2000-evaluation budget and a <c>1e-4</c> convergence tolerance.</summary>
    public static RegressionOptions Default => new();
}

/// <summary>One value a regression may move: a name (so a result names what it changed), a range
/// the search must respect, and the variable's real physical starting value. Where the address of a
/// value the regression overwrites lives is the caller's business, not this type's:
/// <see cref="Regression"/> runs the model through a callback the caller writes.</summary>
public sealed class RegressionParameter
{
    /// <param name="name">Names the value the way the model assigns it -- what a result reports, never a lookup key.</param>
    /// <param name="lower">The range's inclusive lower bound, finite and strictly below
    /// <paramref name="upper"/>, in the variable's own units.</param>
    /// <param name="upper">The range's inclusive upper bound, finite and strictly above <paramref name="lower"/>.</param>
    /// <param name="initial">The variable's real starting value -- inside <c>[lower, upper]</c> --
    /// in its own units.</param>
    /// <exception cref="ArgumentException"><paramref name="name"/> is unusable (<see langword="null"/> or white space), a bound or the initial
    /// value is not finite, the bounds are empty or inverted, or the
    /// initial value lies outside them. Refused on the spot so the caller that wrote the numbers is the one that hears.</exception>
    /// <remarks>
    /// Size the range to the test, never to the file.
    /// </remarks>
    public RegressionParameter(string name, double lower, double upper, double initial)
    {
        // Everything this constructor refuses, it refuses while the numbers are still in hand.
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        if (!double.IsFinite(lower) || !double.IsFinite(upper) || !double.IsFinite(initial))
            throw new ArgumentException(
                $"Parameter '{name}' has a non-finite bound or initial value.", nameof(name));
        // Equal bounds are refused as well as inverted ones, so every range has positive width.
        if (lower >= upper)
            throw new ArgumentException(
                $"Parameter '{name}' has lower bound {lower} at or above upper bound {upper}.",
                nameof(lower));
        // Both bounds are inclusive, so a start exactly on a bound is accepted.
        if (initial < lower || initial > upper)
            throw new ArgumentException(
                $"Parameter '{name}' starts at {initial}, outside [{lower}, {upper}].", nameof(initial));

        Name = name;
        Lower = lower;
        Upper = upper;
        Initial = initial;
    }

    /// <summary>The name that identifies this parameter in a result.</summary>
    public string Name { get; }

    /// <summary>Inclusive lower bound -- the least this value may take.</summary>
    public double Lower { get; }

    /// <summary>Inclusive upper bound -- the most this value may take.</summary>
    public double Upper { get; }

    /// <summary>This value's real starting value -- the regression's starting point, in this
    /// parameter's own units rather than a normalized fiction.</summary>
    public double Initial { get; }

    /// <summary>Whether <paramref name="value"/> lies inside this parameter's range.</summary>
    public bool Contains(double value) => value >= Lower && value <= Upper;
}
