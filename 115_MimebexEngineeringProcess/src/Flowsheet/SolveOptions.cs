namespace Mimebex.Engineering.Process.Flowsheet;

using System;
using System.Threading;

/// <summary>Convergence and scheduling options for a recycle solve.</summary>
public sealed record SolveOptions
{
    /// <summary>Gets the process tear tolerances.</summary>
    public TearTolerances Tolerances { get; init; } = TearTolerances.Default;

    /// <summary>Gets the successful-sweep limit.</summary>
    public int MaxIterations { get; init; } = 100;

    /// <summary>Gets the contraction limit before non-convergence.</summary>
    public int StallWindow { get; init; } = 8;

    /// <summary>Gets the worker count, at least one.</summary>
    public int Parallelism { get; init; } = 1;

    /// <summary>Gets the tear selector; defaults to the minimum selector.</summary>
    public ITearSelector? TearSelector { get; init; } = new MinimumTearSelector();

    /// <summary>Gets the accelerator factory; defaults to Broyden.</summary>
    public Func<IConvergenceAccelerator>? Accelerator { get; init; } = () => new BroydenAccelerator();

    /// <summary>Gets the cancellation token checked at sweep boundaries.</summary>
    public CancellationToken Cancellation { get; init; } = CancellationToken.None;

    /// <summary>Gets the default options.</summary>
    public static SolveOptions Default { get; } = new();
}
