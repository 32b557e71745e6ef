namespace Mimebex.Engineering.Process.Flowsheet;

using System.Threading.Tasks;

internal static partial class UnitSweep
    {
    #region Parallel levels

    /// <summary>
    /// Solves one level's units at once: every unit is evaluated on the pool, up to
    /// <see cref="SolveOptions.Parallelism"/> at a time, against the state as the level found it;
    /// the results are then committed on the calling thread in level order. The first unit that
    /// failed, in level order, ends the level with its outcome, after the units before it are
    /// committed, as the serial run would leave them. Cancellation is rethrown.
    /// </summary>
    private static SolveOutcome? RunParallel(
        SolveSession session,
        SolveOptions options,
        SweepState state,
        int[] level,
        bool allowSkip,
        bool allowCarry)
        {
        var results = new (UnitResult Result, bool Skipped)[level.Length];
        var failures = new Exception?[level.Length];

        Parallel.For(
            0,
            level.Length,
            new ParallelOptions
                {
                MaxDegreeOfParallelism = options.Parallelism,
                CancellationToken = options.Cancellation,
                },
            i =>
                {
                try
                    {
                    results[i] = Evaluate(session, options, state, session.Units[level[i]], allowSkip, allowCarry);
                    }
                catch (Exception ex)
                    {
                    failures[i] = ex;
                    }
                });

        // A cancelled unit cancels the sweep, whatever its place in the level.
        foreach (var failure in failures)
            {
            if (failure is OperationCanceledException)
                {
                throw failure;
                }
            }

        for (var i = 0; i < level.Length; i++)
            {
            var unit = session.Units[level[i]];
            if (failures[i] is { } failed)
                {
                return new SolveOutcome(SolveStatus.Failed, null, unit.Name, failed);
                }

            try
                {
                Commit(session, state, unit, results[i].Result, results[i].Skipped);
                }
            catch (Exception ex) when (ex is not OperationCanceledException)
                {
                return new SolveOutcome(SolveStatus.Failed, null, unit.Name, ex);
                }
            }

        return null;
        }

    #endregion
    }
