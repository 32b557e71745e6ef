namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Why a distillation column stopped without meeting its stage-flow tolerance.
/// </summary>
public enum ColumnNotConvergedReason
{
    /// <summary>
    /// The iteration ran out before every stage flow met its tolerance.
    /// </summary>
    MaxIterations,

    /// <summary>
    /// The iteration stopped improving.
    /// </summary>
    Stalled,

    /// <summary>
    /// The specification is infeasible.
    /// </summary>
    SpecInfeasible,
}
