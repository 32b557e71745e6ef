namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Resolves a cyclic component by tearing streams and iterating till the tear error is at or below one.
/// </summary>
/// <remarks>
/// Each pass sweeps the component's units with the chosen tears open, records the tear error between
/// the assumed and the calculated tears, and has the accelerator write the next tears until the error
/// is at or below one, the passes stall, or the iteration limit is reached.
/// </remarks>
internal static class RecycleSolver
{
    internal static SolveResult Solve(
        SolveSession session,
        SolveOptions options,
        SweepState state,
        CyclicComponent component,
        List<TearResidual> residuals,
        List<string> tearNames,
        ref int iterations,
        ref string? acceleratorName,
        ref SweepState? consistent)
    {
        TearPlan tears = TearSelection.Choose(session, options, component);
        foreach (FlowsheetEdge tear in tears.Streams)
        {
            tearNames.Add(tear.Name);
        }

        // With no tears the seed is skipped. The assumed and calculated lists are then empty, and
        // the accelerator step is never taken.
        if (tears.Streams.Count > 0)
        {
            TearSeed.Initialise(session, state, component.Nodes, tears.Streams);
        }

        IConvergenceAccelerator accelerator = FlowsheetRunner.CreateAccelerator(options);
        accelerator.Reset();
        // Keeps the first accelerator's name across every call that shares this reference.
        acceleratorName ??= accelerator.Name;
        TearErrorTracker errors = new();

        // The once-through order is the same every pass round; only a back stream changes.
        int[][] levels = session.Compiled.OpenLevels(
            component.Nodes,
            tears.Streams,
            tears.Links);

        // Starting at infinity makes the first pass always set a new low and reset the stall
        // count.
        double shiftFloor = double.PositiveInfinity;
        int stagnant = 0;

        for (int iteration = 1; iteration <= options.MaxIterations; iteration++)
        {
            // The state before the pass is what a failure on the first pass reports.
            SweepState before = state.Clone();
            List<MaterialStream> assumed = TearSeed.Read(state, tears.Streams);

            // A failed pass ends the solve with its outcome, reported on the last consistent state.
            SolveOutcome? traceFailure = UnitSweep.Sweep(
                session, options, state, component.Nodes, tears.Streams, tears.Links, levels,
                allowSkip: true, allowCarry: false);
            if (traceFailure is { } failed)
            {
                // On the first pass, consistent may still hold the state left by an earlier call,
                // so the state before this pass is reported instead.
                return FlowsheetRunner.Finish(failed, options, acceleratorName, iterations, tearNames, iteration == 1 ? before : consistent ?? before, residuals);
            }

            // The state behind the last evaluation keeps the unit caches and the residuals aligned.
            consistent = state.Clone();
            List<MaterialStream> calculated = TearSeed.Read(state, tears.Streams);

            double tearError = ErrorOf(errors, options, tears.Streams, assumed, calculated, iteration, residuals, state);

            // When the error is already within tolerance and a unit of the component was skipped, the
            // residuals just recorded are dropped, the assumed tears written back, and the pass run again
            // so the error is measured on the pinned tears.
            if (tearError <= 1.0d && Skipped(state, session, component.Nodes))
            {
                // Drops the last tears.Streams.Count residual entries, so the rerun's entries
                // replace them rather than adding to them.
                residuals.RemoveRange(residuals.Count - tears.Streams.Count, tears.Streams.Count);
                for (int i = 0; i < tears.Streams.Count; i++)
                {
                    state.Material[tears.Streams[i]] = assumed[i];
                }

                SolveOutcome? pinnedFailure = UnitSweep.Sweep(
                    session, options, state, component.Nodes, tears.Streams, tears.Links, levels,
                    allowSkip: false, allowCarry: false);
                if (pinnedFailure is { } pinned)
                {
                    return FlowsheetRunner.Finish(pinned, options, acceleratorName, iterations, tearNames, consistent, residuals);
                }

                consistent = state.Clone();
                calculated = TearSeed.Read(state, tears.Streams);

                tearError = ErrorOf(errors, options, tears.Streams, assumed, calculated, iteration, residuals, state);
            }

            // iterations is shared across components, so it keeps the highest pass number reached.
            iterations = Math.Max(iterations, iteration);

            // An error of exactly 1.0 counts as converged.
            if (tearError <= 1.0d)
            {
                break;
            }

            // The larger of the accelerator's step and the units' shift has to keep reaching new lows;
            // after the stall window without one the run stops as diverging or stalled.
            double step = Math.Max(errors.Step, state.SetShift);
            // Only a strictly lower step counts as a new low. With StallWindow 3, steps 5, 4, 4,
            // 4, 4 stop the run on pass 5.
            if (step < shiftFloor)
            {
                shiftFloor = step;
                stagnant = 0;
            }
            else if (++stagnant >= options.StallWindow)
            {
                NotConvergedReason reason = errors.Diverging
                    ? NotConvergedReason.Diverging
                    : NotConvergedReason.Stalled;
                return FlowsheetRunner.Finish(
                    new SolveOutcome(SolveStatus.NotConverged, reason),
                    options,
                    acceleratorName,
                    iterations,
                    tearNames,
                    consistent,
                    residuals);
            }

            // This check comes before WriteNext, so the last pass's tears are not advanced. The
            // reported state stays the consistent one.
            if (iteration == options.MaxIterations)
            {
                return FlowsheetRunner.Finish(new SolveOutcome(SolveStatus.NotConverged, NotConvergedReason.MaxIterations), options, acceleratorName, iterations, tearNames, consistent, residuals);
            }

            if (tears.Streams.Count > 0)
            {
                WriteNext(options, accelerator, state, tears.Streams, assumed, calculated);
            }
        }

        // Reached after the in-tolerance break, and also without any pass when MaxIterations is
        // below one.
        return null;
    }

    /// <summary>
    /// The tear error used to declare convergence: the largest per-tear ratio, or a unit's shift when
    /// that is the bigger of the two, so a unit that still moves bars convergence.
    /// </summary>
    private static double ErrorOf(
        TearErrorTracker errors,
        SolveOptions options,
        List<FlowsheetEdge> tears,
        List<MaterialStream> assumed,
        List<MaterialStream> calculated,
        int iteration,
        List<TearResidual> residuals,
        SweepState state)
        => Math.Max(errors.Record(options, tears, assumed, calculated, iteration, residuals), state.SetShift);

    /// <summary>One accelerator step, naming the tear if the accelerator cannot form one.</summary>
    private static void WriteNext(
        SolveOptions options,
        IConvergenceAccelerator accelerator,
        SweepState state,
        List<FlowsheetEdge> tears,
        List<MaterialStream> assumed,
        List<MaterialStream> calculated)
    {
        IReadOnlyList<MaterialStream> next;
        try
        {
            next = accelerator.Next(assumed, calculated, options.Tolerances);
        }
        catch (FlowsheetException error) when (error.Reason == NotConvergedReason.TearNotRealised)
        {
            // The accelerator only knows a tear by its position in the assumed list; name it instead.
            throw NameTear(error, tears);
        }

        // The length check keeps the writes below one-to-one with the tears and keeps the indexing
        // within range.
        if (next is null || next.Count != tears.Count)
        {
            throw new FlowsheetException(
                $"{accelerator.Name} returned a tear list of the wrong length.",
                NotConvergedReason.TearNotRealised,
                innerException: null);
        }

        for (int i = 0; i < tears.Count; i++)
        {
            MaterialStream value = next[i]
                ?? throw new FlowsheetException(
                    $"{accelerator.Name} returned a null tear '{tears[i].Name}'.",
                    NotConvergedReason.TearNotRealised,
                    innerException: null);
            state.Material[tears[i]] = value;
        }
    }

    /// <summary>Replaces "Tear stream N" in the message with the flowsheet's own tear name.</summary>
    private static FlowsheetException NameTear(FlowsheetException failure, List<FlowsheetEdge> tears)
    {
        string named = failure.Message;
        // Replaces from the highest number down, so "Tear stream 1" does not rewrite the front of
        // "Tear stream 12".
        for (int i = tears.Count; i >= 1; i--)
        {
            named = named.Replace($"Tear stream {i}", "Tear '" + tears[i - 1].Name + "'", StringComparison.Ordinal);
        }

        // When nothing was renamed, the original exception is returned unchanged.
        if (named == failure.Message)
        {
            return failure;
        }

        return new FlowsheetException(named, NotConvergedReason.TearNotRealised, failure.InnerException);
    }

    /// <summary>True when any unit of the component is recorded as skipped in the state.</summary>
    private static bool Skipped(SweepState state, SolveSession session, int[] component)
    {
        foreach (int node in component)
        {
            // A unit with no entry in state.Units counts as not skipped.
            if (state.Units.TryGetValue(session.Units[node].Name, out SolvedUnit? solved) && solved.Skipped)
            {
                return true;
            }
        }

        return false;
    }
}
