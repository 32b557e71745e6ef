using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction;

/// <summary>
/// Liquid-phase friction terms shared by the Griffith bubble friction calculations: the
/// in-situ liquid velocity, the liquid Reynolds number and the Chen friction factor.
/// </summary>
internal static class GriffithBubbleFriction
{
    /// <summary>Lower bound on the holdup, guarding the in-situ velocity's division by zero when the holdup is itself zero.</summary>
    private const double MinimumHoldup = 0.001;

    /// <summary>The in-situ liquid velocity: the superficial liquid velocity over the holdup (floored at MinimumHoldup).</summary>
    public static double InSituLiquidVelocityFtPerS(FlowConditions conditions)
    {
        // e.g. vsl=0.5 with holdup 0.8 gives 0.625 ft/s; a holdup of 0 gives 0.5/0.001 = 500 ft/s.
        return conditions.LiquidVelocityFtPerS / Math.Max(conditions.LiquidHoldup, MinimumHoldup);
    }

    /// <summary>The liquid Reynolds number at the in-situ liquid velocity.</summary>
    public static ReynoldsNumber ReynoldsNumber(FlowConditions conditions)
    {
        // Using the in-situ velocity makes this Re larger than the superficial one whenever the
        // holdup is below 1.
        return Core.Measures.ReynoldsNumber.From(
            1488.0 * conditions.LiquidDensityLbPerFt3 * InSituLiquidVelocityFtPerS(conditions)
            * conditions.DiameterFeet / conditions.LiquidViscosityCP);
    }

    /// <summary>The Chen friction factor at the liquid Reynolds number.</summary>
    public static FrictionFactor FrictionFactor(FlowConditions conditions)
    {
        // Roughness must be set whenever this Re reaches the turbulent range.
        return FrictionFactorCalculator.Chen(ReynoldsNumber(conditions), conditions.Roughness);
    }
}
