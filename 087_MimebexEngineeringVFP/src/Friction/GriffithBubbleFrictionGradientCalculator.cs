using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Holdup;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction;

/// <summary>
/// Friction pressure gradient with the Griffith bubble treatment for the regime in which its
/// assumption holds; other conditions are delegated to another gradient calculator.
/// </summary>
/// <remarks>
/// In Griffith's bubble flow the friction gradient uses the Fanning form with the liquid
/// density and the in-situ liquid velocity, and a Chen friction factor on the liquid
/// Reynolds number at that velocity.
/// </remarks>
internal sealed class GriffithBubbleFrictionGradientCalculator : IFrictionGradientCalculator
{
    private const double GravitationalConstant = 32.174;

    private readonly IFrictionGradientCalculator _otherPatterns;

    /// <summary>
    /// The fallback gradient is required, since non-bubble conditions are always forwarded to it.
    /// </summary>
    public GriffithBubbleFrictionGradientCalculator(IFrictionGradientCalculator otherPatterns)
    {
        _otherPatterns = otherPatterns ?? throw new ArgumentNullException(nameof(otherPatterns));
    }

    /// <summary>The friction gradient: Fanning form, at the liquid density and the in-situ liquid velocity.</summary>
    public PressureGradient Calculate(FlowConditions conditions)
    {
        // The bubble test uses mixture velocity, gas input fraction and diameter only; anything
        // else goes to the other calculator with the conditions unchanged.
        if (!GriffithBubbleHoldup.IsBubbleFlow(
                conditions.MixtureVelocityFtPerS, conditions.GasInputFraction, conditions.DiameterFeet))
            return _otherPatterns.Calculate(conditions);

        // The factor and the velocity both use the same holdup floor, so a holdup near zero raises
        // Re and v² together.
        double fFanning = GriffithBubbleFriction.FrictionFactor(conditions).Dmnl;
        double vsl = GriffithBubbleFriction.InSituLiquidVelocityFtPerS(conditions);

        // Liquid density replaces the no-slip density used by FanningFrictionGradientCalculator.
        double dpdLfriction =
            (2.0 * fFanning * conditions.LiquidDensityLbPerFt3 * vsl * vsl)
            / (GravitationalConstant * conditions.DiameterFeet * 144.0);

        return PressureGradient.FromPsiPerFt(dpdLfriction);
    }
}
