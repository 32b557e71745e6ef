using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimebex.Numerics.Optimization;

/// <summary>
/// Derivative-free constrained minimiser for the small-dimensional calibrations in this
/// library — model parameter fits, response-surface optima, desired-function roots.
/// </summary>
/// <remarks>
/// <para>The search runs in free parameter space and is handed bounds rather than a
/// transform. Every point the search proposes outside the bounds is recorded as an
/// excursion, whatever the bound handling, so a caller can tell whether the bounds
/// shaped the result.</para>
/// </remarks>
public static class Minimizer
{
    /// <summary>Minimises an objective over a box.</summary>
    /// <param name="objective">The objective to minimise.</param>
    /// <param name="initial">The starting point; its length fixes the dimension.</param>
    /// <param name="lowerBounds">Inclusive lower bound per dimension.</param>
    /// <param name="upperBounds">Inclusive upper bound per dimension.</param>
    /// <param name="options">Solver settings, or <see langword="null"/> for defaults.</param>
    /// <returns>The best point and the solver's bookkeeping.</returns>
    /// <exception cref="MinimizerException">Thrown when the problem or options are invalid.</exception>
    public static MinimizerResult Minimize(
        Func<double[], double> objective,
        double[] initial,
        double[] lowerBounds,
        double[] upperBounds,
        MinimizerOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(objective);
        ArgumentNullException.ThrowIfNull(initial);
        ArgumentNullException.ThrowIfNull(lowerBounds);
        ArgumentNullException.ThrowIfNull(upperBounds);
        // A null options object falls back to the defaults, which are then validated like any
        // caller's settings.
        options ??= MinimizerOptions.Default;
        ValidateOptions(options);

        int dim = initial.Length;
        if (dim == 0)
            throw new MinimizerException("A minimiser needs at least one coordinate.");
        if (lowerBounds.Length != dim || upperBounds.Length != dim)
            throw new MinimizerException(
                $"Initial length {dim} does not match bounds ({lowerBounds.Length}, {upperBounds.Length}).");

        // These are private copies, so an objective that edits the caller's arrays cannot move the
        // start or the bounds during the run.
        double[] start = new double[dim];
        double[] lower = new double[dim];
        double[] upper = new double[dim];
        for (int i = 0; i < dim; i++)
        {
            if (!double.IsFinite(initial[i]) || !double.IsFinite(lowerBounds[i]) || !double.IsFinite(upperBounds[i]))
                throw new MinimizerException($"Coordinate {i} has a non-finite initial value or bound.");
            // Equal bounds are accepted and pin that coordinate. Every returned point is clamped
            // onto the single allowed value.
            if (lowerBounds[i] > upperBounds[i])
                throw new MinimizerException(
                    $"Coordinate {i} has lower bound {lowerBounds[i]} above upper bound {upperBounds[i]}.");
            start[i] = initial[i];
            lower[i] = lowerBounds[i];
            upper[i] = upperBounds[i];
        }

        // Left null, the search derives its own starting step per coordinate.
        double[]? step = null;
        if (options.InitialStep != null)
        {
            if (options.InitialStep.Count != dim)
                throw new MinimizerException(
                    $"InitialStep length {options.InitialStep.Count} does not match the problem dimension {dim}.");
            step = new double[dim];
            for (int i = 0; i < dim; i++)
            {
                double s = options.InitialStep[i];
                if (!double.IsFinite(s) || s <= 0.0)
                    throw new MinimizerException($"InitialStep[{i}] must be finite and positive, got {s}.");
                step[i] = s;
            }
        }

        var excursions = new List<BoundExcursion>();
        int evaluations = 0;
        BoundHandling handling = options.BoundHandling;
        double penaltyWeight = options.BoxPenaltyWeight;

        // The best point seen by the objective, not merely by the search, so a run that
        // stops on its evaluation budget still returns its best point.
        double bestScore = double.PositiveInfinity;
        double[]? bestPoint = null;

        // The vertex is cloned because the search reuses one trial buffer and overwrites vertex
        // arrays in place. Holding the reference would let the best point change after it was
        // recorded.
        double ScoreObserved(double[] vertex)
        {
            double[] probe = (double[])vertex.Clone();
            // The comparison uses the handled score. Under Infeasible, an out-of-box point scores
            // double.MaxValue and is kept only if nothing scored lower. Under Observe, an
            // out-of-box point can become best and is clamped on return.
            double value = Score(probe);
            if (value < bestScore)
            {
                bestScore = value;
                bestPoint = probe;
            }
            return value;
        }

        double Score(double[] x)
        {
            // Counts every score call, including the search's final re-score of its answer. This
            // is the count the result reports.
            evaluations++;

            bool inBounds = true;
            for (int i = 0; i < dim; i++)
            {
                // Negated comparisons make a NaN coordinate count as outside the box.
                if (!(x[i] >= lower[i]) || !(x[i] <= upper[i]))
                {
                    // One entry is added per offending coordinate, so a single proposed point can
                    // add several excursions.
                    excursions.Add(new BoundExcursion(i, x[i], lower[i], upper[i]));
                    inBounds = false;
                }
            }

            switch (handling)
            {
                case BoundHandling.Infeasible:
                    // Non-finite objective values are scored like out-of-box points, so this
                    // branch never hands NaN to the search's comparisons.
                    if (!inBounds) return double.MaxValue;
                    double infeasibleValue = objective(x);
                    return double.IsFinite(infeasibleValue) ? infeasibleValue : double.MaxValue;

                case BoundHandling.Penalty:
                    if (inBounds) return objective(x);
                    // Only an out-of-box point is penalised. An in-box point gets the raw
                    // objective, NaN included.
                    return EvaluateWithBoxPenalty(objective, x, lower, upper, penaltyWeight);

                case BoundHandling.Observe:
                    // The objective is called at out-of-box points too; the excursions are still
                    // recorded above.
                    return objective(x);

                case BoundHandling.ReflectOnce:
                    if (inBounds) return objective(x);
                    // x is ScoreObserved's private probe, so reflecting it in place makes the
                    // recorded best point the point actually scored. Example: x = 1.2 in [0, 1]
                    // scores at 0.8; x = 3.5 reflects to −1.5 and is clamped to 0.
                    ReflectIntoBox(x, lower, upper);
                    return objective(x);

                default:
                    throw new MinimizerException($"Unknown bound handling '{handling}'.");
            }
        }

        bool converged = SimplexSearch.FindMinimum(
            ScoreObserved, start, step, options.Tolerance, options.MaximumEvaluations, out double[]? found);

        // found is null when the budget ran out. The start is used only when no score fell below
        // positive infinity, for instance when every value was NaN.
        double[] point = found ?? bestPoint ?? [.. start];

        // Under ReflectOnce the search's vertex was scored at its reflection, so that is the
        // point returned; clamping the unreflected vertex would return a point never scored.
        if (handling == BoundHandling.ReflectOnce)
        {
            point = (double[])point.Clone();
            ReflectIntoBox(point, lower, upper);
        }

        // Report only points the caller could have accepted.
        var clamped = new double[dim];
        for (int i = 0; i < dim; i++)
            clamped[i] = Math.Clamp(point[i], lower[i], upper[i]);

        // Value comes from the raw objective at the clamped point, not from the search's handled
        // score, so it can differ from a penalised or MaxValue score. This call is not added to
        // Evaluations.
        double value = objective((double[])clamped.Clone());
        return new MinimizerResult
        {
            Point = clamped,
            Value = value,
            Converged = converged,
            Evaluations = evaluations,
            Method = "Nelder-Mead",
            Excursions = excursions,
        };
    }

    private static void ValidateOptions(MinimizerOptions options)
    {
        if (!double.IsFinite(options.Tolerance) || options.Tolerance <= 0.0)
            throw new MinimizerException($"Tolerance must be finite and positive, got {options.Tolerance}.");
        if (options.MaximumEvaluations <= 0)
            throw new MinimizerException($"MaximumEvaluations must be positive, got {options.MaximumEvaluations}.");
        // A zero weight is allowed. The penalty branch then returns the objective at the clamped
        // point with nothing added.
        if (!double.IsFinite(options.BoxPenaltyWeight) || options.BoxPenaltyWeight < 0.0)
            throw new MinimizerException($"BoxPenaltyWeight must be finite and non-negative, got {options.BoxPenaltyWeight}.");
        // Rejects integers cast to the enum that name no member.
        if (!Enum.IsDefined(options.BoundHandling))
            throw new MinimizerException($"Unknown bound handling '{options.BoundHandling}'.");
    }

    /// <summary>
    /// Reflects each out-of-box coordinate once about the bound it crossed, then clamps it
    /// onto the box in case the reflection overshoots the opposite bound.
    /// </summary>
    private static void ReflectIntoBox(double[] x, double[] lower, double[] upper)
    {
        for (int i = 0; i < x.Length; i++)
        {
            if (x[i] < lower[i]) x[i] = 2.0 * lower[i] - x[i];
            else if (x[i] > upper[i]) x[i] = 2.0 * upper[i] - x[i];
            x[i] = Math.Clamp(x[i], lower[i], upper[i]);
        }
    }

    /// <summary>
    /// Evaluates an infeasible point a graded distance from feasibility.
    /// </summary>
    /// <remarks>
    /// The raw objective is applied to the <i>clamped</i> point rather than to <c>x</c>
    /// itself, so an objective that is undefined outside the box is never evaluated
    /// there; the penalty then grows with the squared distance to the box.
    /// </remarks>
    private static double EvaluateWithBoxPenalty(
        Func<double[], double> objective,
        double[] x,
        double[] lower,
        double[] upper,
        double penaltyWeight)
    {
        var clamped = new double[x.Length];
        double violation = 0.0;
        for (int i = 0; i < x.Length; i++)
        {
            clamped[i] = Math.Clamp(x[i], lower[i], upper[i]);
            // Only the out-of-box part of each coordinate contributes; an in-box coordinate adds
            // nothing.
            if (x[i] < lower[i])
            {
                double gap = lower[i] - x[i];
                violation += gap * gap;
            }
            else if (x[i] > upper[i])
            {
                double gap = x[i] - upper[i];
                violation += gap * gap;
            }
        }

        double value = objective(clamped);
        if (violation <= 0.0)
            return value;

        // Scale by the magnitude at the feasible boundary, so the same weight behaves the
        // same for an objective near zero and one in the thousands. The violation is the
        // squared distance, so the penalty is too: it stays small close to the boundary
        // and grows quickly, without the kink an absolute distance would add there.
        double scale = Math.Abs(value) + 1.0;
        // Example: x = 12 in [0, 10] with objective 4 at the clamped point 10 and weight 1e6. The
        // violation is 4 and the scale is 5, so the result is 4 + 5·1e6·4 = 20000004.
        return value + (scale * penaltyWeight * violation);
    }
}
