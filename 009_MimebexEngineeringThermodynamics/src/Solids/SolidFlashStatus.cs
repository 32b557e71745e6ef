namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>The outcome of a flash that admits a solid phase.</summary>
public enum SolidFlashStatus
{
    /// <summary>The flash reached its tolerance.</summary>
    Converged,

    /// <summary>The feed holds nothing that can form the solid.</summary>
    NoFormer,

    /// <summary>The solid is not favoured; the fluid is reported as it is.</summary>
    NoSolidFormed,

    /// <summary>The solid amount did not converge.</summary>
    NotConverged,

    /// <summary>The fluid equilibrium did not converge.</summary>
    FluidNotConverged,

    /// <summary>The water solid cannot be evaluated at this state.</summary>
    WaterSolidNotSupported,
}
