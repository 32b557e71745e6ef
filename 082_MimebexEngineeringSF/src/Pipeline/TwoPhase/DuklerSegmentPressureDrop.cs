/*
 * Holds a segment's friction and kinetic-energy pressure drops in psi, with the total fixed once
 * in the constructor as their sum. The values are stored as given, with no validation.
 */
namespace Mimebex.Engineering.SF.Pipeline.TwoPhase;

/// <summary>
/// Segment pressure-drop decomposition result (psi).
/// Friction + kinetic-energy components per Procedure 4.4 §4.4.3.
/// </summary>
public sealed record DuklerSegmentPressureDrop
{
    public DuklerSegmentPressureDrop(double frictionPressureDrop, double kineticEnergyPressureDrop)
    {
        FrictionPressureDrop = frictionPressureDrop;
        KineticEnergyPressureDrop = kineticEnergyPressureDrop;
        TotalPressureDrop = frictionPressureDrop + kineticEnergyPressureDrop;
    }

    public double FrictionPressureDrop { get; }

    public double KineticEnergyPressureDrop { get; }

    public double TotalPressureDrop { get; }
}
