using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Holdup;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction;

/// <summary>
/// Calculates the frictional pressure gradient using Ansari's model with Dukler acceleration (Eq 26)
/// </summary>
public class AnsariFrictionGradientCalculator() : IFrictionGradientCalculator
{
    private const double GravitationalConstant = 32.174; // ft/s²

    /// <summary>
    /// Calculates the frictional pressure gradient in the mixture using the Ansari methodology.
    /// </summary>
    public PressureGradient Calculate(FlowConditions conditions)
    {
        // PatternFlow sets the gas input fraction to 1 − liquid input fraction, so the two always
        // sum to one.
        var velocities = AnsariFrictionCalculator.PatternFlow(conditions);
        var inputs = AnsariHoldup.Inputs(conditions);

        // Only slug flow uses Eq 26 here. Every other pattern goes through the Fanning gradient
        // with Ansari friction.
        if (AnsariHoldup.DetermineFlowPattern(velocities, inputs) != AnsariFlowPattern.Slug)
            return _otherPatterns.Calculate(conditions);

        var slug = AnsariHoldup.SolveSlugUnit(velocities, inputs);
        double fM = ((DimensionlessBase)AnsariFrictionCalculator.SlugFriction(conditions, slug)).Dmnl;

        double rhoSlug = (conditions.LiquidDensityLbPerFt3 * slug.HLLS) + conditions.GasDensityLbPerFt3 * (1 - slug.HLLS);
        // (1 − Beta) scales the term to the liquid-slug share of the unit. 144 converts lbf/ft² to
        // psi.
        double vm = conditions.MixtureVelocityFtPerS;

        // Eq 26 - Two-phase friction pressure drop with Dukler acceleration (English units)
        return PressureGradient.FromPsiPerFt(
            (2.0 * fM * rhoSlug * vm * vm * (1.0 - slug.Beta)) /
            (GravitationalConstant * conditions.DiameterFeet * 144.0)
        );
    }

    private readonly FanningFrictionGradientCalculator _otherPatterns = new FanningFrictionGradientCalculator(new AnsariFrictionCalculator());
}
