namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// The outcome of a flowsheet solve as a single comparable value, so a run can be
/// checked for reproducibility without inspecting several fields at once.
/// </summary>
public enum SolveStatus
    {
    /// <summary>
    /// Zero is the default, so an unset status reads as Converged.
    /// </summary>
    Converged = 0,

    NotConverged = 1,

    /// <summary>
    /// A unit operation threw. The exception is attached to the outcome.
    /// </summary>
    Failed = 2,
    }
