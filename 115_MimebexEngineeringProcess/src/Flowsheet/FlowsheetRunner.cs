/*
 * Runs a compiled flowsheet wave by wave against one sweep state owned by the solve session. In
 * each wave, the acyclic units are swept first, and each recycle cluster is then handed to the
 * recycle solver. The public Solve starts from the flowsheet's own state. The internal overload
 * starts from carried state and lets acyclic sweeps use it. A FlowsheetException thrown while
 * solving becomes a failed result rather than escaping. Results built here come from Finish, which
 * assembles them from the sweep state, the recorded tear residuals and the sorted tear names.
 */
using Mimebex.Engineering.Process.Specs;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// Executes a <see cref="Flowsheet"/>: sweeps acyclic runs in topological order, and solves
/// each recycle loop simultaneously with an accelerator over its tear streams.
/// </summary>
public static class FlowsheetRunner
{
    /// <summary>The inlet-skip threshold of the convergence gate, as a fraction of the edge flow base.</summary>
    public const double InletSkipFraction = 1e-2;

    /// <summary>
    /// Solves a flowsheet from its own stream and unit state. A flowsheet that fails to solve
    /// returns a non-converged <see cref="SolveResult"/>, not an exception.
    /// </summary>
    public static SolveResult Solve(Flowsheet flowsheet, SolveOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(flowsheet);
        // A null options falls back to SolveOptions.Default, whereas the internal overload
        // requires options to be passed.
        options ??= SolveOptions.Default;
        return SolveCore(flowsheet, options, carry: null);
    }

    /// <summary>Solves a flowsheet starting from carried stream and unit state.</summary>
    internal static SolveResult Solve(
        Flowsheet flowsheet, SolveOptions options, SolveCarry carry)
    {
        ArgumentNullException.ThrowIfNull(flowsheet);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(carry);
        return SolveCore(flowsheet, options, carry);
    }

    private static SolveResult SolveCore(
        Flowsheet flowsheet, SolveOptions options, SolveCarry? carry)
    {
        // Runs outside the try block, so an invalid option throws its ArgumentException to the
        // caller instead of becoming a failed result; only FlowsheetException is caught below.
        RequireOptions(options);
        SolveSession? session = null;
        // Copy of the state taken after each successful acyclic sweep; RecycleSolver may also
        // replace it through ref. On failure it is reported in place of the live state.
        SweepState? snapshot = null;

        var residuals = new List<TearResidual>();
        var tearNames = new List<string>();
        var cyclicClustersSolved = false;
        // Updated by RecycleSolver through ref, and reported as the iteration count only once a
        // cyclic cluster has been reached.
        var largestCluster = 0;
        string? failedAccelerator = null;

        try
        {
            session = SolveSession.Open(flowsheet, carry);
            var state = session.State;

            foreach (var wave in session.Compiled.Waves)
            {
                // The acyclic units of a wave are swept before its recycle clusters.
                if (wave.Acyclic.Length > 0)
                {
                    // Acyclic units have no tear edges, so empty edge and tear-name lists are
                    // passed. Carried state is allowed only when the solve was started from a
                    // SolveCarry.
                    var sweep = UnitSweep.Sweep(
                        session,
                        options,
                        state,
                        wave.Acyclic,
                        Array.Empty<FlowsheetEdge>(),
                        Array.Empty<string>(),
                        wave.AcyclicLevels,
                        allowSkip: true,
                        allowCarry: carry != null);
                    // A non-null outcome means the sweep stopped early, and it is reported at
                    // once. The iteration count is 0 when no cluster has run yet.
                    if (sweep is not null)
                    {
                        return Finish(
                            sweep.Value,
                            options,
                            failedAccelerator,
                            cyclicClustersSolved ? largestCluster : 0,
                            tearNames,
                            state,
                            residuals);
                    }

                    // Taken only after the sweep succeeded, so a later failure reports state as it
                    // stood after this wave's acyclic part.
                    snapshot = state.Clone();
                }

                foreach (var component in wave.Cyclic)
                {
                    cyclicClustersSolved = true;
                    var cluster = RecycleSolver.Solve(
                        session,
                        options,
                        state,
                        component,
                        residuals,
                        tearNames,
                        ref largestCluster,
                        ref failedAccelerator,
                        ref snapshot);
                    // A non-null result from a cluster ends the whole solve and is returned
                    // unchanged.
                    if (cluster is not null)
                    {
                        return cluster;
                    }
                }
            }

            // Reached only when every wave passed. A flowsheet with no recycle cluster reports one
            // iteration, while one with clusters reports largestCluster.
            var numerical = new SolveOutcome(SolveStatus.Converged, null, null, null);
            return Finish(
                numerical,
                options,
                failedAccelerator,
                cyclicClustersSolved ? largestCluster : 1,
                tearNames,
                state,
                residuals);
        }
        catch (FlowsheetException failure)
        {
            // Prefers the last snapshot, then the live session state, and finally an empty state
            // when SolveSession.Open itself threw and session is still null.
            var state = snapshot ?? session?.State ?? new SweepState();
            var outcome = new SolveOutcome(
                SolveStatus.Failed,
                failure.Reason ?? NotConvergedReason.NotSolved,
                null,
                failure);
            return Finish(
                outcome,
                options,
                failedAccelerator,
                cyclicClustersSolved ? largestCluster : 0,
                tearNames,
                state,
                residuals);
        }
    }

    /// <summary>How many times the flowsheet's graph has been compiled.</summary>
    public static int CompilationCount(Flowsheet flowsheet)
    {
        ArgumentNullException.ThrowIfNull(flowsheet);
        return flowsheet.CompilationCount;
    }

    internal static IConvergenceAccelerator CreateAccelerator(SolveOptions options)
    {
        // Accelerator is a factory called on each use; if it produces null, an
        // ArgumentNullException is thrown.
        return options.Accelerator() ?? throw new ArgumentNullException(nameof(options), "SolveOptions.Accelerator returned null.");
    }

    // Every SolveResult is built here from an outcome and the sweep state.
    internal static SolveResult Finish(
        SolveOutcome outcome,
        SolveOptions options,
        string? acceleratorName,
        int iterations,
        List<string> tearNames,
        SweepState state,
        List<TearResidual> residuals)
    {
        // With no failed accelerator recorded, the name comes from a fresh accelerator, which
        // means the factory is called once more.
        acceleratorName ??= CreateAccelerator(options).Name;
        // Edges that hold a stream, in the order the sweeps recorded them.
        var edges = new List<SolvedEdge>();
        // Edges listed in EdgeOrder but holding neither a material nor an energy stream are left
        // out of the result.
        foreach (var edge in state.EdgeOrder)
        {
            state.Material.TryGetValue(edge, out var material);
            state.Energy.TryGetValue(edge, out var energy);
            if (material is not null || energy is not null)
            {
                edges.Add(new SolvedEdge(edge, material, energy));
            }
        }

        var products = new List<SolvedProduct>();
        foreach (var address in state.ProductOrder)
        {
            state.MaterialProducts.TryGetValue(address, out var material);
            state.EnergyProducts.TryGetValue(address, out var energy);
            if (material is not null || energy is not null)
            {
                products.Add(new SolvedProduct(address, material, energy));
            }
        }

        var units = new List<SolvedUnit>(state.UnitOrder.Count);
        foreach (var name in state.UnitOrder)
        {
            // Each name in UnitOrder is looked up in Units, so the two must stay in step.
            units.Add(state.Units[name]);
        }

        // Sorts the caller's list in place, so the reported tear order does not depend on the
        // order in which clusters found their tears.
        tearNames.Sort(StringComparer.Ordinal);
        return new SolveResult(
            outcome.Status,
            outcome.Reason,
            outcome.FailedUnit,
            outcome.Failure,
            iterations,
            acceleratorName,
            tearNames.ToArray(),
            edges,
            products,
            units,
            residuals.ToArray(),
            null,
            null);
    }

    /// <summary>Rejects any unset or invalid solve option before a solve begins.</summary>
    private static void RequireOptions(SolveOptions options)
    {
        // These checks throw argument exceptions rather than FlowsheetException, so they reach the
        // caller directly. MaxIterations, StallWindow and Parallelism must each be at least 1.
        ArgumentNullException.ThrowIfNull(options.TearSelector);
        ArgumentNullException.ThrowIfNull(options.Accelerator);
        ArgumentNullException.ThrowIfNull(options.Tolerances);
        if (options.MaxIterations < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(options), "MaxIterations must be at least 1.");
        }

        if (options.StallWindow < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(options), "StallWindow must be at least 1.");
        }

        if (options.Parallelism < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(options), "Parallelism must be at least 1.");
        }
    }
}
