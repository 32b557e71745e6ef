namespace Mimebex.Engineering.Thermodynamics.Envelopes.CriticalPoint;

/// <summary>How a critical point was obtained.</summary>
public enum CriticalPointKind
{
    /// <summary>The true (thermodynamic) critical point of the mixture.</summary>
    TrueCritical,

    /// <summary>A pseudo-critical point from mixing rules on the component constants.</summary>
    PseudoCritical,

    /// <summary>The mechanical critical point of the mixture treated as one pseudo-component.</summary>
    MechanicalCritical,
}
