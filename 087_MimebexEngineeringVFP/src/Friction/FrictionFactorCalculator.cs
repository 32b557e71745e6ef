using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.VFP.Friction
{
    /// <summary>
    /// Calculates Fanning friction factors for pipe flow across the laminar and turbulent
    /// regimes, using validated measures and the Chen correlation for turbulent flow.
    /// </summary>
    public static class FrictionFactorCalculator
    {
        /// <summary>
        /// These names identify the offending parameter in validation failures.
        /// </summary>
        private const string ReynoldsNumberParameter = "reynoldsNumber.Dmnl";
        private const string RoughnessParameter = "roughness.Dmnl";

        /// <summary>
        /// Reynolds number below which the flow is treated as stationary and the Fanning
        /// friction factor is zero.
        /// </summary>
        private const double ZeroFlowReynolds = 9.113902524445499e-305;

        /// <summary>
        /// Calculates the Fanning friction factor using the Chen correlation.
        /// </summary>
        /// <param name="reynoldsNumber">The Reynolds number measure (dimensionless, within ReynoldsNumberBounds.Any)</param>
        /// <param name="roughness">Optional roughness dimensionless measure (must be within roughnessBounds if provided)</param>
        /// <param name="roughnessBounds">Optional bounds to validate roughness against. If null, RoughnessBounds.Any is used.</param>
        /// <returns>The Fanning friction factor (dimensionless, within FrictionFactorBounds.Any)</returns>
        public static FrictionFactor Chen(ReynoldsNumber reynoldsNumber, Roughness? roughness, ScalarBounds? roughnessBounds = null)
        {
            // Roughness may be null only when Re is below 2100 (laminar or stationary); the
            // turbulent branch reads roughness.Value. When roughnessBounds is null, the turbulent
            // branch validates against RoughnessBounds.Any.
            double fanningFriction = ChenDmnl(reynoldsNumber.Dmnl, roughness?.Dmnl, roughnessBounds);
            return FrictionFactor.From(fanningFriction);
        }

        /// <summary>
        /// Calculates the Fanning friction factor using the Chen correlation
        /// <paramref name="reynoldsNumberDmnl">The Reynolds number, for turbulent flow should be > 2.1E3</paramref>
        /// <paramref name="pipeEquivalentDimensionlessRoughness">pipe Equivalent Roughness</paramref>
        /// <paramref name="roughnessBounds">Optional bounds to validate roughness against. If null, RoughnessBounds.Any is used.</paramref>
        /// </summary>
        /// <returns>The Fanning friction factor (dimensionless) within bounds of 0.0 to 0.2</returns>
        private static double ChenDmnl(double re, double? roughnessDmnl, ScalarBounds? roughnessBounds)
        {
            // Verify the Reynolds number is within valid bounds first
            ReynoldsNumberBounds.Any.Validate(re, ReynoldsNumberParameter);
            
            // Avoid potential divide by zero issues
            if (re < ZeroFlowReynolds)
            {
                // Stationary, no flow.
                return 0.0;
            }
            else if (re >= 2.1E3)
            {
                // Turbulent Flow: use the provided bounds or default to Roughness.Any
                return TurbulentFlowByChenDmnl(re, roughnessDmnl!.Value, roughnessBounds ?? RoughnessBounds.Any);
            }
            else
            {
                // Laminar Flow
                return LaminarFlowDmnl(re);
            }

        }

        /// <summary>
        /// Gets the Fanning friction factor for laminar flow (16/Re)
        /// </summary>
        /// <param name="reynoldsNumberDmnl">Reynolds number (dimensionless, within ReynoldsNumberBounds.Any)</param>
        /// <returns>The Fanning friction factor (dimensionless, within FrictionFactorBounds.Any)</returns>
        private static double LaminarFlowDmnl(double reynoldsNumberDmnl)
        {
            // Validate input
            ReynoldsNumberBounds.Any.Validate(reynoldsNumberDmnl, ReynoldsNumberParameter);
            
            // e.g. Re=1000 gives 0.016; just below the 2100 switch it is about 0.0076.
            double fanningFriction = 16.0 / reynoldsNumberDmnl;
            // The laminar result goes through the same bound check as the turbulent one.
            FrictionFactorBounds.Any.Validate(fanningFriction, "result");
            return fanningFriction;
        }

        /// <summary>
        /// Internal method to calculate Fanning friction factor for turbulent flow using the Chen correlation.
        /// </summary>
        /// <param name="reynoldsNumberDmnl">The Reynolds number, for turbulent flow should be > 2.1E3</param>
        /// <param name="roughnessDmnl">Pipe Equivalent Roughness</param>
        /// <param name="roughnessBounds">Bounds to validate roughness against</param>
        /// <returns>The Fanning friction factor (dimensionless) within bounds of 0.0 to 0.2</returns>
        internal static double TurbulentFlowByChenDmnl(double reynoldsNumberDmnl, double roughnessDmnl, ScalarBounds roughnessBounds)
        {
            // Validate inputs
            ReynoldsNumberBounds.Any.Validate(reynoldsNumberDmnl, ReynoldsNumberParameter);
            // Roughness is checked against the caller's bounds: Gray passes
            // EffectiveRoughnessBounds.Any, while Chen defaults to RoughnessBounds.Any.
            roughnessBounds.Validate(roughnessDmnl, RoughnessParameter);
            
            double fanningFriction;
            // This holds 1/√f in Chen's explicit form; e.g. a smooth pipe (ε=0) at Re=1e5 gives
            // about 14.9.
            fanningFriction = -4 * Math.Log10((roughnessDmnl / 3.7065) - (5.0452 / reynoldsNumberDmnl) * Math.Log10((Math.Pow(roughnessDmnl, 1.1098) / 2.8257) + Math.Pow(7.149 / reynoldsNumberDmnl, 0.8981)));
            // Squaring the reciprocal gives the Fanning factor, about 0.0045 for the example
            // above.
            fanningFriction = Math.Pow((1 / fanningFriction), 2);
            
            // Validation of result: should be between 0 and 0.2 for reasonable pipe flow
            FrictionFactorBounds.Any.Validate(fanningFriction, "result");
            return fanningFriction;
        }
    }

}
