namespace Mimebex.Numerics.Optimization;

/// <summary>
/// How the optimizer should treat an evaluation that introduces non-finite values
/// (NaN or Infinity) into the best-so-far point.
/// </summary>
public enum BoundHandling
{
    /// <summary>
    /// Default. An infeasible point is replaced with <see cref="double.PositiveInfinity"/>
    /// before candidate comparison.
    /// </summary>
    Infeasible = 0,

    /// <summary>
    /// Adds a weighted out-of-bounds penalty to the objective before candidate comparison.
    /// </summary>
    Penalty = 1,

    /// <summary>
    /// Solver returns the actual (possibly infeasible) value.
    /// Caller is responsible for what happens next.
    ///
    /// Intended for diagnostic use only (e.g. plotting the optimizer trajectory).
    /// </summary>
    Observe = 2,

    /// <summary>
    /// An out-of-box coordinate is reflected once about the bound it crossed, then clamped
    /// (in case the reflection overshoots the opposite bound), and the objective is scored
    /// at that point. The objective is never called outside the box.
    /// </summary>
    ReflectOnce = 3
}
