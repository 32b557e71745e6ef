namespace Mimebex.Engineering.Process.Specs
{
#pragma warning disable STS0040, IDE0040
    /// <summary>
    /// Meets every adjust spec together, by Newton's method on a residual vector: re-solving
    /// the recycle-tearing flowsheet for each probe, and stepping by the solution of the
    /// Jacobian's linear system. A single spec is stepped along the secant through its last
    /// two points instead.
    /// <para>
    /// Iteration is capped at <see cref="MaxIterations"/>, and every step is backtracked
    /// until it lowers the residual norm or the line search runs out.
    /// </para>
    /// </summary>
    public sealed class NewtonSpecSolver : ISpecSolver
    {
        /// <summary>
        /// The retry probe goes half as far as the first, on the same side, before the last resort
        /// of probing the other way.
        /// </summary>
        private const double ProbeRetryFactor = 0.5;
        /// <summary>
        /// With a span of 200, a negligible diagonal moves its variable by 20.
        /// </summary>
        private const double DiagonalFallbackFraction = 0.1;

        /// <summary>Constructs a solver that stops after 25 iterations.</summary>
        public NewtonSpecSolver()
            : this(25)
        {
        }

        /// <summary>
        /// Constructs a solver that stops after <paramref name="maxIterations"/> iterations.
        /// </summary>
        /// <param name="maxIterations">The iteration cap.</param>
        public NewtonSpecSolver(int maxIterations)
        {
            // With a cap of zero the loop would never run, and every unsolved case would report
            // the iteration cap straight after the first solve.
            if (maxIterations < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(maxIterations), "MaxIterations must be at least 1.");
            }

            MaxIterations = maxIterations;
        }

        /// <inheritdoc />
        public string Name => "Newton";

        /// <summary>Gets the iteration cap.</summary>
        public int MaxIterations { get; }

        /// <inheritdoc />
        public SpecSolveResult SolveSpecs(
            Flowsheet.Flowsheet flowsheet,
            IReadOnlyList<AdjustSpec> specs,
            Flowsheet.SolveOptions? options = null)
        {
            ArgumentNullException.ThrowIfNull(flowsheet);
            ArgumentNullException.ThrowIfNull(specs);

            options ??= Flowsheet.SolveOptions.Default;

            // No specs means one plain solve, an empty report list, and nothing recorded.
            if (specs.Count == 0)
            {
                return new SpecSolveResult(Flowsheet.FlowsheetRunner.Solve(flowsheet, options), []);
            }

            // Names are compared case-sensitively. They are what reports and stop reasons carry,
            // so two specs with one name could not be told apart.
            HashSet<string> names = new(StringComparer.Ordinal);
            foreach (AdjustSpec spec in specs)
            {
                if (!names.Add(spec.Name))
                {
                    throw new ArgumentException(
                        $"Adjust spec '{spec.Name}' is listed more than once.", nameof(specs));
                }
            }

            int count = specs.Count;
            double[] x = new double[count];
            double[] lower = new double[count];
            double[] upper = new double[count];

            for (int i = 0; i < count; i++)
            {
                lower[i] = specs[i].Minimum;
                upper[i] = specs[i].Maximum;
                // A starting value outside its range is pulled onto the nearest bound. Every later
                // point is clamped too, so no evaluated point lies outside [Minimum, Maximum].
                x[i] = Clamp(specs[i].Read(flowsheet), lower[i], upper[i]);
            }

            List<Flowsheet.SpecPoint>[] history = new List<Flowsheet.SpecPoint>[count];
            List<Flowsheet.SpecPoint>[] rejected = new List<Flowsheet.SpecPoint>[count];
            for (int i = 0; i < count; i++)
            {
                history[i] = [];
                rejected[i] = [];
            }

            Flowsheet.SolveResult? warm = null;
            SolveCarry carry = new();

            Evaluation current = Evaluate(flowsheet, specs, options, x, warm, carry);
            // With no solve at the start there is nothing to difference. The null status keeps the
            // solve's own status, and the reports carry NaN finals because no point was accepted.
            if (current.Result.Status != Flowsheet.SolveStatus.Converged)
            {
                return Finish(current.Result, specs, history, rejected, null, null, null, null);
            }

            Accept(current, x, history, ref warm);
            // Already on target, so the method returns without a single step.
            if (Within(specs, current.Residual))
            {
                return Finish(current.Result, specs, history, rejected, null, null, null, null);
            }

            // Which side of its target each spec has been seen on: a spec that touched both
            // sides is navigating a boundary rather than blocked by it.
            bool[] positive = new bool[count];
            bool[] negative = new bool[count];
            Note(specs, current.Residual, positive, negative);

            double[]? previousX = null;
            double[]? previousResidual = null;
            // Stays null for a single spec, which skips the diagonal check after a stall.
            double[,]? finalJacobian = null;

            for (int iteration = 0; iteration < MaxIterations; iteration++)
            {
                // Checked once per iteration, ahead of any probe of that iteration.
                options.Cancellation.ThrowIfCancellationRequested();

                // Taken only on a single spec's first iteration, and it uses up one iteration of
                // the cap.
                if (count == 1 && previousX is null)
                {
                    // There is no step to difference against yet, so a probe supplies the
                    // second point the secant needs.
                    double span = upper[0] - lower[0];
                    // For x = 50 and a span of 100, the magnitude is max(0.05, 0.01) = 0.05.
                    double magnitude = Math.Max(
                        1e-3 * Math.Max(Math.Abs(x[0]), 1d),
                        1e-4 * span);

                    double[] probes = ProbeSteps(x[0], lower[0], upper[0], magnitude);

                    // A spec with no room to move at all cannot be adjusted toward its target.
                    if (probes.Length == 0)
                    {
                        return Finish(
                            current.Result, specs, history, rejected,
                            Flowsheet.SolveStatus.NotConverged,
                            Flowsheet.NotConvergedReason.SpecInfeasible,
                            Infeasible(specs, x, lower, upper, new double[1], current.Residual, positive, negative)
                                ?? specs[0].Name,
                            null);
                    }

                    Evaluation? other = null;
                    double[]? otherX = null;

                    // Probes that fail here are not recorded among the rejected points.
                    foreach (double probe in probes)
                    {
                        double[] candidate = (double[])x.Clone();
                        candidate[0] = x[0] + probe;

                        Evaluation probed = Evaluate(flowsheet, specs, options, candidate, warm, carry);
                        if (probed.Result.Status == Flowsheet.SolveStatus.Converged)
                        {
                            other = probed;
                            otherX = candidate;
                            break;
                        }
                    }

                    if (other is null || otherX is null)
                    {
                        return Finish(
                            current.Result, specs, history, rejected,
                            Flowsheet.SolveStatus.NotConverged,
                            Flowsheet.NotConvergedReason.JacobianProbeFailed, null, specs[0].Name);
                    }

                    // The starting point becomes the secant's older point and the probe its newer
                    // one. The probe is accepted without checking that it lowers the residual.
                    previousX = [x[0]];
                    previousResidual = [current.Residual[0]];

                    x = otherX;
                    current = other.Value;
                    Accept(current, x, history, ref warm);

                    Note(specs, current.Residual, positive, negative);
                    if (Within(specs, current.Residual))
                    {
                        return Finish(current.Result, specs, history, rejected, null, null, null, null);
                    }
                }
                else
                {
                    double[] step;

                    if (count == 1)
                    {
                        // The secant through the last two points, kept away from zero so a
                        // vanishing difference cannot produce an infinite step.
                        double delta = x[0] - previousX![0];
                        double slope = Math.Abs(delta) > 1e-14
                            ? (current.Residual[0] - previousResidual![0]) / delta
                            : Math.CopySign(
                                1e-14,
                                current.Residual[0] == 0d ? 1d : current.Residual[0]);

                        // Floored at 1e-18 with its sign kept, a zero counting as positive, so the
                        // division below stays finite.
                        if (Math.Abs(slope) < 1e-18)
                        {
                            slope = Math.CopySign(1e-18, slope == 0d ? 1d : slope);
                        }

                        step = [-current.Residual[0] / slope];
                    }
                    else
                    {
                        // This costs one extra flowsheet solve per movable variable, and more
                        // where a probe fails and the next one is tried.
                        if (!TryJacobian(
                                flowsheet, specs, options, x, current.Residual, lower, upper, warm, carry,
                                out double[,] jacobian, out int failed))
                        {
                            return Finish(
                                current.Result, specs, history, rejected,
                                Flowsheet.SolveStatus.NotConverged,
                                Flowsheet.NotConvergedReason.JacobianProbeFailed,
                                null, specs[failed].Name);
                        }

                        // Kept for the stall check below, which needs the last Jacobian even when
                        // this iteration makes no progress.
                        finalJacobian = jacobian;

                        double[] rightHand = new double[count];
                        for (int spec = 0; spec < count; spec++)
                        {
                            rightHand[spec] = -current.Residual[spec];
                        }

                        // A singular system, with a pivot under 1e-18, falls back to stepping each
                        // variable by its own diagonal.
                        step = SolveLinear(jacobian, rightHand) ?? DiagonalStep(jacobian, rightHand, lower, upper);
                    }

                    // Saved before the step is taken, because the next secant differences against
                    // it.
                    previousX = (double[])x.Clone();
                    previousResidual = (double[])current.Residual.Clone();

                    bool progressed = false;
                    double scale = 1d;
                    Evaluation accepted = current;
                    double[] point = x;
                    double merit = Norm(current.Residual);

                    // At most eight trial points: the full step, then halves down to 1/128 of it.
                    for (int damping = 0; damping < 8; damping++)
                    {
                        double[] candidate = new double[count];
                        bool moved = false;

                        for (int spec = 0; spec < count; spec++)
                        {
                            // Clamping follows the scaling, per variable, so a halved step can
                            // still land on the same bound.
                            candidate[spec] = Clamp(x[spec] + scale * step[spec], lower[spec], upper[spec]);
                            moved |= !Nearly(candidate[spec], x[spec]);
                        }

                        // Every variable is pinned where the step would push it, so there is no
                        // new point and no solve is spent.
                        if (!moved)
                        {
                            break;
                        }

                        Evaluation probed = Evaluate(flowsheet, specs, options, candidate, warm, carry);
                        // A point the flowsheet cannot solve is recorded, and the step is halved
                        // as for a worse point.
                        if (probed.Result.Status != Flowsheet.SolveStatus.Converged)
                        {
                            Reject(probed, candidate, history, rejected);
                            scale *= 0.5;
                            continue;
                        }

                        double value = Norm(probed.Residual);

                        // Merit starts at the current norm, so the first candidate that lowers it
                        // ends the search. Shorter steps after it are never tried.
                        if (value < merit)
                        {
                            merit = value;
                            accepted = probed;
                            point = (double[])candidate.Clone();
                            progressed = true;

                            if (value < Norm(current.Residual))
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A backtracked candidate is reported too: where the solver
                            // probed and turned back is part of what its work was.
                            Reject(probed, candidate, history, rejected);
                        }

                        scale *= 0.5;
                    }

                    // Without improvement, x and warm stay as they were, and the stop checks below
                    // look at the last accepted point.
                    if (progressed)
                    {
                        x = point;
                        current = accepted;
                        Accept(current, x, history, ref warm);
                    }

                    Note(specs, current.Residual, positive, negative);
                    if (Within(specs, current.Residual))
                    {
                        return Finish(current.Result, specs, history, rejected, null, null, null, null);
                    }

                    // No trial lowered the norm, so the run ends here as infeasible or stalled. It
                    // does not retry with a fresh Jacobian.
                    if (!progressed)
                    {
                        string? infeasible = Infeasible(
                            specs, x, lower, upper, step, current.Residual, positive, negative);

                        // A coupled step can point away from a wall that a spec's own
                        // direction presses into, so the diagonal steps are asked too.
                        if (infeasible is null && finalJacobian is not null)
                        {
                            // The crossing flags stand in for both side flags. Only a sign change
                            // made while the variable actually moved exempts a spec.
                            bool[] crossed = CrossedWhileMoving(history, lower, upper);
                            infeasible = Infeasible(
                                specs, x, lower, upper, OwnSteps(finalJacobian, current.Residual),
                                current.Residual, crossed, crossed);
                        }

                        if (infeasible is not null)
                        {
                            return Finish(
                                current.Result, specs, history, rejected,
                                Flowsheet.SolveStatus.NotConverged,
                                Flowsheet.NotConvergedReason.SpecInfeasible,
                                infeasible, null);
                        }

                        return Finish(
                            current.Result, specs, history, rejected,
                            Flowsheet.SolveStatus.NotConverged,
                            Flowsheet.NotConvergedReason.Stalled, null, null);
                    }
                }
            }

            // The cap was reached with every iteration still making progress.
            return Finish(
                current.Result, specs, history, rejected,
                Flowsheet.SolveStatus.NotConverged,
                Flowsheet.NotConvergedReason.MaxIterations, null, null);
        }

        private static Evaluation Evaluate(
            Flowsheet.Flowsheet baseline,
            IReadOnlyList<AdjustSpec> specs,
            Flowsheet.SolveOptions options,
            double[] x,
            Flowsheet.SolveResult? warm,
            SolveCarry carry)
        {
            // Each probe is built from the baseline, not from the previous probe's sheet.
            Flowsheet.Flowsheet sheet = Apply(baseline, specs, x);

            // A converged previous solution seeds the recycle tears of the next solve.
            if (warm is not null && warm.Status == Flowsheet.SolveStatus.Converged && warm.Tears is { Count: > 0 })
            {
                sheet = Warm(sheet, warm);
            }

            // One carry is shared by every solve of this run, probes included.
            Flowsheet.SolveResult result = Flowsheet.FlowsheetRunner.Solve(sheet, options, carry);

            // On a failed solve both arrays stay all zeros. Only Status tells such a point from
            // one exactly on target.
            double[] residual = new double[specs.Count];
            double[] measured = new double[specs.Count];
            if (result.Status == Flowsheet.SolveStatus.Converged)
            {
                for (int i = 0; i < specs.Count; i++)
                {
                    measured[i] = specs[i].Measure(result);
                    residual[i] = ResidualOf(measured[i], specs[i]);
                }
            }

            return new Evaluation(result, residual, measured);
        }

        /// <summary>
        /// Records a solved evaluation into the trajectory, and makes it available as the
        /// next solve's starting point.
        /// </summary>
        private static void Accept(
            Evaluation evaluation,
            double[] x,
            List<Flowsheet.SpecPoint>[] history,
            ref Flowsheet.SolveResult? warm)
        {
            if (evaluation.Result.Status == Flowsheet.SolveStatus.Converged)
            {
                warm = evaluation.Result;
            }

            // Indices are 1-based and count accepted points only. Every spec's list grows
            // together, so spec 0's count serves for all.
            int evaluationIndex = history[0].Count + 1;
            for (int spec = 0; spec < x.Length; spec++)
            {
                history[spec].Add(new Flowsheet.SpecPoint(
                    evaluationIndex, x[spec],
                    evaluation.Measured[spec], evaluation.Residual[spec],
                    evaluation.Result.Iterations));
            }
        }

        /// <summary>
        /// Records an evaluation that was made and not followed: a probe the model could not
        /// solve, or a backtracking step that did not improve.
        /// </summary>
        private static void Reject(
            Evaluation evaluation,
            double[] x,
            List<Flowsheet.SpecPoint>[] history,
            List<Flowsheet.SpecPoint>[] rejected)
        {
            // A rejected point carries the index of the accepted point it was tried from.
            int evaluationIndex = Math.Max(1, history[0].Count);

            bool converged = evaluation.Result.Status == Flowsheet.SolveStatus.Converged;
            for (int spec = 0; spec < x.Length; spec++)
            {
                // The residual is only defined where the model answered at all.
                rejected[spec].Add(new Flowsheet.SpecPoint(
                    evaluationIndex, x[spec],
                    converged ? evaluation.Measured[spec] : double.NaN,
                    converged ? evaluation.Residual[spec] : double.NaN,
                    evaluation.Result.Iterations));
            }
        }

        /// <summary>
        /// Evaluates each variable's Jacobian column by a forward difference, and reports
        /// which one's probe failed to solve where it could not. A variable with no room to
        /// move leaves its column zero.
        /// </summary>
        private static bool TryJacobian(
            Flowsheet.Flowsheet baseline,
            IReadOnlyList<AdjustSpec> specs,
            Flowsheet.SolveOptions options,
            double[] x,
            double[] residual,
            double[] lower,
            double[] upper,
            Flowsheet.SolveResult? warm,
            SolveCarry carry,
            out double[,] jacobian,
            out int failedColumn)
        {
            int count = x.Length;
            jacobian = new double[count, count];
            failedColumn = -1;

            for (int column = 0; column < count; column++)
            {
                double span = upper[column] - lower[column];
                // For x = 200 and a span of 1000, the step is max(0.02, 0.001) = 0.02.
                double steps = Math.Max(
                    1e-4 * Math.Max(Math.Abs(x[column]), 1d),
                    1e-6 * span);

                double[] probes = ProbeSteps(x[column], lower[column], upper[column], steps);

                if (probes.Length == 0)
                {
                    continue;
                }

                Evaluation? probed = null;
                double chosen = 0d;

                // Jacobian probes are never recorded in the trajectory, whether they solve or
                // fail.
                foreach (double step in probes)
                {
                    double[] probe = (double[])x.Clone();
                    probe[column] = x[column] + step;

                    Evaluation evaluation = Evaluate(baseline, specs, options, probe, warm, carry);
                    if (evaluation.Result.Status == Flowsheet.SolveStatus.Converged)
                    {
                        probed = evaluation;
                        chosen = step;
                        break;
                    }
                }

                if (probed is null)
                {
                    failedColumn = column;
                    return false;
                }

                for (int spec = 0; spec < count; spec++)
                {
                    // Divided by the step actually taken, which a bound may have shortened or
                    // reversed. With 9.99 below an upper bound of 10, the divisor can be -0.05,
                    // -0.025 or 0.01.
                    jacobian[spec, column] = (probed.Value.Residual[spec] - residual[spec]) / chosen;
                }
            }

            return true;
        }

        /// <summary>
        /// The difference steps to try for one column, in order, each in place of the last.
        /// </summary>
        private static double[] ProbeSteps(double value, double lower, double upper, double magnitude)
        {
            // The probe turns away from whichever bound it would cross.
            double span = magnitude;
            // For 9.99 in [0, 10] with magnitude 0.05, the span flips to -0.05. Where the range is
            // narrower than the magnitude on both sides, the second flip restores the upward
            // direction and the clamp shortens it.
            if (value + span > upper)
            {
                span = -span;
            }

            if (value + span < lower)
            {
                span = -span;
            }

            // Tried in order: the full step, half of it on the same side, then the full step on
            // the other side.
            double[] factors = [1d, ProbeRetryFactor, -1d];
            List<double> steps = new(factors.Length);

            foreach (double factor in factors)
            {
                double probe = Clamp(value + span * factor, lower, upper);
                double step = probe - value;

                // A step clamped to nothing is dropped. All three drop only when the range is a
                // single point.
                if (step == 0d)
                {
                    continue;
                }

                // Where the bound shortens a difference, a later one can land on the same
                // probe, and evaluating it again would conclude the same thing.
                bool duplicate = false;
                foreach (double earlier in steps)
                {
                    if (Nearly(value + earlier, probe))
                    {
                        duplicate = true;
                        break;
                    }
                }

                if (!duplicate)
                {
                    steps.Add(step);
                }
            }

            return [.. steps];
        }

        /// <summary>
        /// Applies a candidate through each specification's writer, leaving the baseline as it was.
        /// </summary>
        private static Flowsheet.Flowsheet Apply(
            Flowsheet.Flowsheet baseline, IReadOnlyList<AdjustSpec> specs, double[] x)
        {
            Flowsheet.Flowsheet sheet = baseline;
            for (int spec = 0; spec < specs.Count; spec++)
            {
                // Writers run in spec order, each on the sheet the previous one returned.
                sheet = specs[spec].Write(sheet, x[spec]);
            }

            return sheet;
        }

        /// <summary>
        /// Makes the previous solution the developed recycle state for the next probe.
        /// </summary>
        private static Flowsheet.Flowsheet Warm(
            Flowsheet.Flowsheet sheet, Flowsheet.SolveResult previous)
        {
            // Tears is non-null here, because Evaluate calls this only for a converged result with
            // at least one tear.
            Flowsheet.TearGuess[] guesses = new Flowsheet.TearGuess[previous.Tears!.Count];
            for (int i = 0; i < guesses.Length; i++)
            {
                string name = previous.Tears[i];
                guesses[i] = new Flowsheet.TearGuess(name, previous.Material(name));
            }

            return sheet.WithTearGuesses(guesses);
        }

        /// <summary>Builds the final result for either a success or a stop.</summary>
        private static SpecSolveResult Finish(
            Flowsheet.SolveResult result,
            IReadOnlyList<AdjustSpec> specs,
            List<Flowsheet.SpecPoint>[] history,
            List<Flowsheet.SpecPoint>[] rejected,
            Flowsheet.SolveStatus? status,
            Flowsheet.NotConvergedReason? reason,
            string? infeasible,
            string? probeFailure)
        {
            IReadOnlyList<Flowsheet.SpecReport> reports = Reports(specs, history, rejected);

            // A null status leaves the solve's own status and reason as they are. That covers
            // success and a start that could not be solved.
            if (status is { } stopped)
            {
                result = result.WithSpecOutcome(stopped, reason, infeasible, probeFailure);
            }

            return new SpecSolveResult(result, reports);
        }

        /// <summary>Builds the report half of the result, one entry per specification.</summary>
        private static IReadOnlyList<Flowsheet.SpecReport> Reports(
            IReadOnlyList<AdjustSpec> specs,
            List<Flowsheet.SpecPoint>[] history,
            List<Flowsheet.SpecPoint>[] rejected)
        {
            Flowsheet.SpecReport[] reports = new Flowsheet.SpecReport[specs.Count];
            for (int spec = 0; spec < specs.Count; spec++)
            {
                // A spec with no accepted point reports NaN for its variable, measured value and
                // residual.
                Flowsheet.SpecPoint? final = history[spec].Count == 0 ? null : history[spec][^1];

                reports[spec] = new Flowsheet.SpecReport(
                    specs[spec].Name,
                    specs[spec].Target,
                    specs[spec].Tolerance,
                    specs[spec].AbsoluteTolerance,
                    final?.Variable ?? double.NaN,
                    final?.Measured ?? double.NaN,
                    final?.Residual ?? double.NaN,
                    history[spec].ToArray(),
                    rejected[spec].ToArray());
            }

            return reports;
        }

        /// <summary>Whether every specification is inside its residual tolerance.</summary>
        private static bool Within(IReadOnlyList<AdjustSpec> specs, double[] residual)
        {
            for (int i = 0; i < specs.Count; i++)
            {
                // Written negated so that a NaN residual counts as outside its tolerance.
                if (!(Math.Abs(residual[i]) <= specs[i].Tolerance))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Marks, for each specification outside its tolerance, which side of its target it is on.
        /// </summary>
        private static void Note(
            IReadOnlyList<AdjustSpec> specs, double[] residual, bool[] positive, bool[] negative)
        {
            for (int spec = 0; spec < residual.Length; spec++)
            {
                // A residual inside its tolerance marks neither side.
                if (residual[spec] > specs[spec].Tolerance)
                {
                    positive[spec] = true;
                }

                if (residual[spec] < -specs[spec].Tolerance)
                {
                    negative[spec] = true;
                }
            }
        }

        /// <summary>
        /// The first specification that is outside its tolerance, has not been seen on both
        /// sides of its target, and sits on a bound its step presses into or cannot leave.
        /// </summary>
        private static string? Infeasible(
            IReadOnlyList<AdjustSpec> specs,
            double[] x,
            double[] lower,
            double[] upper,
            double[] step,
            double[] residual,
            bool[] positive,
            bool[] negative)
        {
            for (int spec = 0; spec < specs.Count; spec++)
            {
                if (Math.Abs(residual[spec]) <= specs[spec].Tolerance)
                {
                    continue;
                }

                // A spec seen on both sides of its target has had the target between points
                // already reached, so a bound is not taken as blocking it.
                if (positive[spec] && negative[spec])
                {
                    continue;
                }

                bool any = Nearly(x[spec], lower[spec]);
                bool above = Nearly(x[spec], upper[spec]);

                // A zero step at a bound counts as pressing into it. A NaN step from OwnSteps
                // compares false everywhere, so it never counts.
                bool moving =
                    (any && step[spec] < 0d) ||
                    (above && step[spec] > 0d) ||
                    (any && step[spec] == 0d) ||
                    (above && step[spec] == 0d);

                if ((any || above) && moving)
                {
                    return specs[spec].Name;
                }
            }

            return null;
        }

        /// <summary>
        /// The step each specification would take on its own diagonal of the Jacobian, or NaN
        /// where that diagonal is negligible against the rest of its row.
        /// </summary>
        private static double[] OwnSteps(double[,] jacobian, double[] residual)
        {
            int count = residual.Length;
            double[] steps = new double[count];

            for (int row = 0; row < count; row++)
            {
                double largest = 0d;
                for (int column = 0; column < count; column++)
                {
                    largest = Math.Max(largest, Math.Abs(jacobian[row, column]));
                }

                double diagonal = jacobian[row, row];
                // The diagonal must exceed 1e-8 of the row's largest entry, 5e-8 when that entry
                // is 5. An all-zero row gives NaN.
                steps[row] = double.IsFinite(diagonal) && Math.Abs(diagonal) > 1e-8 * largest
                    ? -residual[row] / diagonal
                    : double.NaN;
            }

            return steps;
        }

        /// <summary>
        /// Whether each specification's residual changed sign between two accepted points
        /// without both points resting on the same bound.
        /// </summary>
        private static bool[] CrossedWhileMoving(
            List<Flowsheet.SpecPoint>[] history, double[] lower, double[] upper)
        {
            bool[] crossed = new bool[history.Length];

            for (int spec = 0; spec < history.Length; spec++)
            {
                List<Flowsheet.SpecPoint> points = history[spec];
                for (int i = 1; i < points.Count && !crossed[spec]; i++)
                {
                    Flowsheet.SpecPoint before = points[i - 1];
                    Flowsheet.SpecPoint after = points[i];

                    // Only a strict sign change counts, so a residual of exactly zero crosses
                    // nothing.
                    if (Math.Sign(before.Residual) * Math.Sign(after.Residual) < 0)
                    {
                        // A sign change while both points sit on one bound comes from other
                        // variables moving, not from this one carrying its spec across.
                        bool pinned =
                            (Nearly(before.Variable, lower[spec]) && Nearly(after.Variable, lower[spec])) ||
                            (Nearly(before.Variable, upper[spec]) && Nearly(after.Variable, upper[spec]));

                        crossed[spec] = !pinned;
                    }
                }
            }

            return crossed;
        }

        /// <summary>The measured value's distance from the target, in the specification's scale.</summary>
        private static double ResidualOf(double measured, AdjustSpec spec)
            => (measured - spec.Target) / Scale(spec);

        private static double Scale(AdjustSpec spec)
        {
            // With no absolute tolerance the residual is relative to the target. The 1e-30 floor
            // keeps a zero target from dividing by zero.
            if (spec.AbsoluteTolerance == 0d)
            {
                return Math.Max(Math.Abs(spec.Target), 1e-30);
            }

            // For target 100, Tolerance 0.01 and AbsoluteTolerance 0.5, the scale is 150. The spec
            // is then within when |measured − 100| ≤ 1.5, which is 1% of 100 plus 0.5.
            return Math.Abs(spec.Target) + spec.AbsoluteTolerance / spec.Tolerance;
        }

        private static double Clamp(double value, double lower, double upper)
            => Math.Min(upper, Math.Max(lower, value));

        private static bool Nearly(double left, double right)
        {
            // The tolerance is relative above magnitude 1 and absolute below it. 1e6 and 1e6 +
            // 5e-7 count as equal (limit 1e-6), while near zero the limit is 1e-12.
            double magnitude = Math.Max(1d, Math.Max(Math.Abs(left), Math.Abs(right)));
            return Math.Abs(left - right) <= 1e-12 * magnitude;
        }

        private static double Norm(double[] residual)
        {
            // Taken over scaled residuals, so specs in different units weigh by their tolerance
            // scale.
            double sum = 0d;
            foreach (double value in residual)
            {
                sum += value * value;
            }

            return Math.Sqrt(sum);
        }

        /// <summary>
        /// A step from the Jacobian's diagonal alone, used where the full system is singular. A
        /// negligible diagonal moves its variable a fixed fraction of its span toward the target.
        /// </summary>
        private static double[] DiagonalStep(double[,] jacobian, double[] rightHand, double[] lower, double[] upper)
        {
            double[] step = new double[rightHand.Length];
            for (int i = 0; i < step.Length; i++)
            {
                double diagonal = jacobian[i, i];
                if (Math.Abs(diagonal) > 1e-18)
                {
                    // The right-hand side is the negated residual, so this is the one-variable
                    // Newton step −r / J[i,i].
                    step[i] = rightHand[i] / diagonal;
                }
                else
                {
                    double span = upper[i] - lower[i];
                    // A zero residual gives direction 0 and no move.
                    double direction = rightHand[i] == 0d ? 0d : Math.CopySign(1d, rightHand[i]);
                    step[i] = direction * DiagonalFallbackFraction * span;
                }
            }

            return step;
        }

        /// <summary>
        /// Solves the linear system by Gauss-Jordan elimination with partial pivoting, or
        /// returns null where a pivot is negligible.
        /// </summary>
        private static double[]? SolveLinear(double[,] matrix, double[] rightHand)
        {
            int size = rightHand.Length;
            // Works on copies, so the caller's Jacobian is kept intact for the diagonal check
            // after a stall.
            double[,] work = new double[size, size];
            double[] solution = new double[size];

            for (int row = 0; row < size; row++)
            {
                solution[row] = rightHand[row];
                for (int column = 0; column < size; column++)
                {
                    work[row, column] = matrix[row, column];
                }
            }

            for (int pivot = 0; pivot < size; pivot++)
            {
                int best = pivot;
                double largest = Math.Abs(work[pivot, pivot]);
                for (int row = pivot + 1; row < size; row++)
                {
                    double candidate = Math.Abs(work[row, pivot]);
                    if (candidate > largest)
                    {
                        largest = candidate;
                        best = row;
                    }
                }

                // The threshold is absolute, not scaled to the matrix, so a Jacobian whose entries
                // are all tiny is treated as singular.
                if (largest < 1e-18)
                {
                    return null;
                }

                if (best != pivot)
                {
                    (solution[pivot], solution[best]) = (solution[best], solution[pivot]);
                    // Columns left of the pivot are already zero in both rows, so the swap starts
                    // at the pivot.
                    for (int column = pivot; column < size; column++)
                    {
                        (work[pivot, column], work[best, column]) = (work[best, column], work[pivot, column]);
                    }
                }

                double divisor = work[pivot, pivot];
                for (int column = pivot; column < size; column++)
                {
                    work[pivot, column] /= divisor;
                }

                solution[pivot] /= divisor;

                // Rows above are eliminated as well as rows below, leaving the identity, so no
                // back substitution follows.
                for (int row = 0; row < size; row++)
                {
                    if (row == pivot)
                    {
                        continue;
                    }

                    double factor = work[row, pivot];
                    for (int column = pivot; column < size; column++)
                    {
                        work[row, column] -= factor * work[pivot, column];
                    }

                    solution[row] -= factor * solution[pivot];
                }
            }

            return solution;
        }

        /// <summary>
        /// What one evaluation of the specifications produced: the solve itself, the
        /// residual of each specification, and the value measured off it.
        /// </summary>
        private readonly struct Evaluation
        {
            public Evaluation(
                Flowsheet.SolveResult result, double[] residual, double[] measured)
            {
                Result = result;
                Residual = residual;
                Measured = measured;
            }

            public Flowsheet.SolveResult Result { get; }

            public double[] Residual { get; }

            public double[] Measured { get; }
        }
    }
}
