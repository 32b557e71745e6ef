using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// The reason code for a VFP fluid-model basis rejection.
/// </summary>
public enum VfpFluidRejection
{
    /// <summary>Local-state inversion is not supported.</summary>
    LocalStateUnsupported = 0,
    /// <summary>The standard-conditions separation basis is not supported.</summary>
    StandardSeparationUnsupported = 1,
    /// <summary>
    /// Surface rates do not match the fluid model's standard black-oil state.
    /// </summary>
    SurfaceRatesDoNotMatchBasis = 2,
}

/// <summary>
/// Provides typed access to VFP fluid properties as a function of pressure
/// (and optionally temperature).
/// </summary>
public interface IVfpFluidProvider
{
    /// <summary>
    /// Gets fluid state at the specified pressure.
    /// </summary>
    /// <param name="p">Local pressure.</param>
    /// <returns>Fluid state at the specified conditions.</returns>
    VfpFluidState GetState(Pressure p);

    /// <summary>
    /// Gets fluid state at the specified pressure and local temperature.
    /// </summary>
    /// <param name="p">Local pressure.</param>
    /// <param name="t">Local temperature.</param>
    /// <returns>Fluid state at the specified conditions.</returns>
    VfpFluidState GetState(Pressure p, Temperature t)
        => GetState(p);
}

/// <summary>
/// Thrown when a fluid property basis cannot accept a request, carrying the
/// reason category so callers can tell a basis rejection from a solver failure.
/// </summary>
/// <param name="reason">The basis reason category.</param>
/// <param name="message">The exception message.</param>
public sealed class VfpFluidBasisException(VfpFluidRejection reason, string message)
    : InvalidOperationException(message)
{
    /// <summary>
    /// Gets the basis reason category.
    /// </summary>
    public VfpFluidRejection Reason { get; } = reason;
}
