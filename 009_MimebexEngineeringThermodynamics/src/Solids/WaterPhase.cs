namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>Where the water of a solid assembly sits: in the fluid, or frozen out as ice.</summary>
public enum WaterPhase
{
    Fluid,
    Ice,
}
