using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Numerics.Optimization;
using MinimizerExcursion = Mimebex.Numerics.Optimization.BoundExcursion;

namespace Mimebex.Engineering.Thermodynamics.LabMatch
{
    /// <summary>
    /// Lines calculated results up against measured ones and refines generation parameters by
    /// minimizing the summed weighted objective of the comparisons.
    /// </summary>
    public static class Regression
    {
        /// <summary>
        /// Searches a calculation against measured values, where <paramref name="compare"/>
        /// produces the comparisons for one candidate parameter vector.
        /// </summary>
        /// <exception cref="NoMeasuredDataException">
        /// The comparisons at the initial point match no measured value.
        /// </exception>
        public static RegressionResult RunAgainst(
            IReadOnlyList<RegressionParameter> parameters,
            Func<IReadOnlyList<double>, IReadOnlyList<ComparisonResult>> compare,
            RegressionOptions? options = null)
        {
            ArgumentNullException.ThrowIfNull(parameters);
            ArgumentNullException.ThrowIfNull(compare);

            // Every comparison counts equally in this objective, and compare runs once per
            // evaluation, plus once more for the empty-data check below.
            var setup = new RegressionSetup(parameters, candidate => compare(candidate).Sum(c => c.WeightedObjective));

            // Judged at the point the search starts from: a curve matched by nothing there would
            // otherwise still report a successful run.
            if (compare([.. parameters.Select(p => p.Initial)]).Sum(c => c.MatchedCount) == 0)
                throw new NoMeasuredDataException();

            return Run(setup, options);
        }

        /// <summary>
        /// Refines a calculation against measured values.
        /// </summary>
        public static RegressionResult Run(RegressionSetup setup, RegressionOptions? options = null)
        {
            ArgumentNullException.ThrowIfNull(setup);

            RegressionOptions opts = options ?? RegressionOptions.Default;

            // A zero evaluation cap is what default(RegressionOptions) sets; it is refused rather
            // than run as a search that takes no step.
            if (opts.MaximumEvaluations <= 0)
                throw new ArgumentOutOfRangeException(nameof(options), opts.MaximumEvaluations,
                    "MaximumEvaluations must be positive. Use RegressionOptions.Default or " +
                    "set it explicitly; default(RegressionOptions) leaves it at zero.");

            // Zero, negative, NaN and infinite tolerances are all refused.
            if (!double.IsFinite(opts.Tolerance) || opts.Tolerance <= 0)
                throw new ArgumentOutOfRangeException(nameof(options), opts.Tolerance,
                    "Tolerance must be finite and positive.");

            IReadOnlyList<RegressionParameter> parameters = setup.Parameters;

            // Array positions are the minimizer's dimensions and follow the order of parameters,
            // which is what lets the dimension ordinals below be mapped back to names.
            double[] initial = parameters.Select(p => p.Initial).ToArray();
            double[] lower = parameters.Select(p => p.Lower).ToArray();
            double[] upper = parameters.Select(p => p.Upper).ToArray();

            // One tenth of each span, with a small floor.
            double[] stepFraction = parameters.Select(p => Math.Max((p.Upper - p.Lower) * 0.1, 1e-9)).ToArray();

            // Initial steps are one tenth of each span: bounds 0 to 50 give 5. Since bounds are
            // strictly ordered, the 1e-9 floor applies only to spans below 1e-8.
            double startingObjective = setup.Objective(initial);

            MinimizerResult state = Minimizer.Minimize(
                candidate => setup.Objective(candidate),
                initial,
                lower,
                upper,
                new MinimizerOptions
                {
                    Tolerance = opts.Tolerance,
                    MaximumEvaluations = opts.MaximumEvaluations,
                    BoundHandling = BoundHandling.ReflectOnce,
                    InitialStep = stepFraction,
                });

            // The minimizer carries each excursion as a dimension ordinal, so the name is put
            // back here while `parameters` is in scope.
            var excursions = new BoundExcursion[state.Excursions.Count];

            for (int i = 0; i < state.Excursions.Count; i++)
            {
                MinimizerExcursion record = state.Excursions[i];
                // record.Dimension indexes parameters in the same order as the arrays passed to
                // the minimizer.
                excursions[i] = new BoundExcursion(parameters[record.Dimension].Name, record.Proposed, record.Lower, record.Upper);
            }

            // Recomputed with the same objective as startingObjective, so the two figures compare
            // directly. This costs one extra evaluation.
            double finalObjective = setup.Objective(state.Point);

            return new RegressionResult(
                parameters,
                state.Point,
                startingObjective,
                finalObjective,
                state.Evaluations,
                excursions,
                state.Converged);
        }
    }
}
