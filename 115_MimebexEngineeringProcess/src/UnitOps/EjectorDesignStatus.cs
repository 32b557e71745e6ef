namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// Why a requested suction pressure was or was not satisfied.
/// </summary>
public enum EjectorDesignStatus
{
    /// <summary>The reference operating point already met the target.</summary>
    Found = 0,

    /// <summary>Even the maximum attainable entrainment stayed at or above the target.</summary>
    AboveMotiveAlone,

    /// <summary>Even infinite entrainment remained at or below the target, or is otherwise unreachable.</summary>
    AtOrBelowSuction,

    /// <summary>The continuous map was unavailable or non-finite at an endpoint, so no root could be bracketed.</summary>
    NotBracketed,
}
