using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Friction
{
    /// <summary>
    /// Calculates friction pressure gradient using the Fanning friction factor method.
    /// Used by Beggs &amp; Brill, Orkiszewski, and Duns &amp; Ros within their respective patterns.
    /// </summary>
    public class FanningFrictionGradientCalculator : IFrictionGradientCalculator
    {
        /// <summary>Gravitational constant in ft/s²</summary>
        private const double GravitationalConstant = 32.174;

        private readonly IFrictionFactorCalculator _frictionFactorCalculator;

        /// <summary>Creates a Fanning gradient calculator using the given friction factor calculator.</summary>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="frictionFactorCalculator"/> is null.</exception>
        public FanningFrictionGradientCalculator(IFrictionFactorCalculator frictionFactorCalculator)
        {
            // A null calculator is rejected here so that Calculate never has to check it.
            _frictionFactorCalculator = frictionFactorCalculator
                ?? throw new ArgumentNullException(nameof(frictionFactorCalculator));
        }

        /// <summary>Calculates Fanning friction pressure gradient from flow conditions.</summary>
        public PressureGradient Calculate(FlowConditions conditions)
        {
            // The factor must be Fanning: the 2·f·ρ·v² form below assumes it.
            double fFanning = _frictionFactorCalculator.Calculate(conditions).Dmnl;
            double vm = conditions.MixtureVelocityFtPerS;

            // Dividing by g_c·d gives lbf/ft² per ft and /144 gives psi/ft; e.g. f=0.005, ρn=50,
            // vm=10, d=0.25 gives about 0.0432 psi/ft.
            double dpdLfriction =
                (2.0 * fFanning * conditions.NoSlipDensityLbPerFt3 * vm * vm)
                / (GravitationalConstant * conditions.DiameterFeet * 144.0);

            return PressureGradient.FromPsiPerFt(dpdLfriction);
        }
    }
}
