using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SF.Pipeline.TwoPhase;

/// <summary>
/// Checks a computed two-phase pressure gradient before it is returned.
/// </summary>
internal static class TwoPhaseGradientGuard
{
    /// <summary>
    /// Rejects a non-finite gradient, naming which term was not finite, then checks
    /// the total against the multi-phase pressure gradient bounds.
    /// </summary>
    public static void ValidateTotal(double friction, double elevation, double total)
    {
        // Non-finite values are rejected here with the offending term named, before the bounds
        // check sees them.
        if (!double.IsFinite(friction) || !double.IsFinite(elevation) || !double.IsFinite(total))
        {
            // "Their sum" means both terms were finite but the addition overflowed.
            var cause = !double.IsFinite(friction) && !double.IsFinite(elevation)
                ? "both the friction and elevation terms are"
                : !double.IsFinite(friction) ? "the friction term is" : !double.IsFinite(elevation) ? "the elevation term is" : "their sum is";
            throw new ArgumentOutOfRangeException(nameof(total), total, $"Multi-Phase Pressure Gradient must be a finite value: {cause} not finite. Got:");
        }

        PressureGradientBounds.MultiPhase.Validate(PressureGradient.FromPsiPerFt(total));
    }
}
