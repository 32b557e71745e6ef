namespace Mimebex.Engineering.Process;

/// <summary>What a unit operation runs with: a cancellation token and an optional flash warm-start cache.</summary>
public sealed record UnitContext
{
    /// <summary>Checked between steps of a run.</summary>
    public CancellationToken Cancellation { get; init; }

    /// <summary>The cache flashes may start from.</summary>
    public IFlashWarmStartCache? WarmStart { get; init; }
}
