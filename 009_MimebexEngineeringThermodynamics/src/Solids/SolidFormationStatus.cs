namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>The outcome of a solid-formation search.</summary>
public enum SolidFormationStatus
{
    /// <summary>The formation point was found.</summary>
    Found,

    /// <summary>The feed holds nothing that can form the solid.</summary>
    NoFormer,

    /// <summary>The solid is already stable at the start of the search range.</summary>
    StableOverRange,

    /// <summary>The solid did not form anywhere in the search range.</summary>
    NotFormedInRange,

    /// <summary>The crossing was bracketed but its solve did not converge.</summary>
    NotConverged,

    /// <summary>The fluid equilibrium did not converge at a point of the search.</summary>
    FluidNotConverged,
}
