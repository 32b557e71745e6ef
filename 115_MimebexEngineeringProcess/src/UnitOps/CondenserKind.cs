namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// How the condenser disposes of the condensed liquid.
/// </summary>
public enum CondenserKind
{
    /// <summary>All vapour condensed; liquid product only.</summary>
    Total = 0,

    /// <summary>Part of the vapour condensed; liquid and residual vapour.</summary>
    Partial,

    /// <summary>No condenser; the top stage vapour is the overhead product.</summary>
    None,
}
