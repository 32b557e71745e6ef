using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>
/// Result of a flash with derivatives.
/// </summary>
public sealed class FlashWithDerivativesResult
{
    /// <summary>
    /// The phase equilibrium at the solved conditions.
    /// </summary>
    public required PhaseEquilibrium Equilibrium { get; init; }

    /// <summary>
    /// The Jacobian of the specification flash.
    /// </summary>
    public required FlashJacobian Jacobian { get; init; }
}
