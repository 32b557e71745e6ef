/*
 * Holds the pipe-flow correlations for friction factor and for liquid and gas velocity, all in
 * field units. FrictionFactor picks the laminar or the Chen turbulent correlation from the
 * Reynolds number. The velocity methods read flow rates in ft3/s and diameters in inches or feet,
 * and return a Velocity built from ft/s. Each method checks its inputs and its result with
 * Requires and Ensures before wrapping the number in a measure type.
 */
using System;
using Mimebex.PipeFlow.Measures;
using Mimebex.PVT.Measures;
using Mimebex.UnitsOfMeasure.Measures;
using static Conditions.Condition;

namespace Mimebex.PipeFlow.Helpers
{
    public static class PipeFlowCommon
    {
        private static FrictionFactor FrictionFactorTurbulentFlowByChen(ReynoldsNumber reynoldsNumber, Roughness pipeRoughness)
        {
            Requires(reynoldsNumber.Dmnl, nameof(reynoldsNumber)).IsGreaterThan(0);
            Requires(pipeRoughness.Dmnl, nameof(pipeRoughness)).IsGreaterThan(0);

            // Relative roughness and Reynolds number both enter logarithms and a power here, which
            // is why both must be positive; the result is 1/A squared.
            var A = -4 * Math.Log10(pipeRoughness.Dmnl / 3.7065 - 5.0452 / reynoldsNumber.Dmnl *
                Math.Log10(Math.Pow(pipeRoughness.Dmnl, 1.1098) / 2.8257 + Math.Pow(7.149 / reynoldsNumber.Dmnl, 0.8981)));
            var result = Math.Pow(1 / A, 2);

            Ensures(result).IsGreaterThan(0);

            return Mimebex.PipeFlow.Measures.FrictionFactor.From(result);
        }

        private static FrictionFactor FrictionFactorLaminarFlow(ReynoldsNumber reynoldsNumber)
        {
            Requires(reynoldsNumber.Dmnl, nameof(reynoldsNumber)).IsGreaterThan(0);

            // At Re = 1000 this gives 16 / 1000 = 0.016.
            var result = 16 / reynoldsNumber.Dmnl;

            Ensures(result).IsGreaterThan(0);

            return Mimebex.PipeFlow.Measures.FrictionFactor.From(result);
        }

        public static FrictionFactor FrictionFactor(ReynoldsNumber reynoldsNumber, Roughness pipeRoughness)
        {
            // Below Re 2100 the laminar formula is used and pipeRoughness is ignored, so it is
            // only checked when Re is 2100 or more.
            if (reynoldsNumber.Dmnl < 2100)
                return FrictionFactorLaminarFlow(reynoldsNumber);

            return FrictionFactorTurbulentFlowByChen(reynoldsNumber, pipeRoughness);
        }

        public static Velocity LiquidFlowVelocity(FlowRate rate, Length diameter)
        {
            Requires(rate.BblPerD, nameof(rate)).IsGreaterOrEqual(0);
            Requires(diameter.Inches, nameof(diameter)).IsGreaterThan(0);

            // This is rate divided by the area pi*D^2/4, with D in feet from inches/12; 1 ft3/s in
            // a 12-inch pipe gives 4/pi ≈ 1.27 ft/s.
            var result = 4 * rate.Ft3PerS / (Math.PI * Math.Pow(diameter.Inches / 12, 2)); // ft/s

            Ensures(result).IsGreaterOrEqual(0);

            return Velocity.FromFtPerS(result);
        }

        public static Velocity GasFlowVelocity(FlowRate gasRate, Length diameter, GasCompressibilityFactor zFactor,
            Temperature temperature, Pressure pressure)
        {
            Requires(gasRate.MmscfPerD, nameof(gasRate)).IsGreaterOrEqual(0);
            Requires(diameter.Inches, nameof(diameter)).IsGreaterThan(0);

            // 1.2732395447351628 is 4/pi; the standard gas rate is scaled to flowing conditions by
            // z, by T over 60 °F in Rankine, and by 14.7 psi over p.
            var result = 1.2732395447351628 / Math.Pow(diameter.Feet, 2) * gasRate.Ft3PerS * ((DimensionlessBase)zFactor).Dmnl *
                (temperature.DegR / Temperature.FromDegF(60).DegR) * (14.7 / pressure.Psi);

            Ensures(result).IsGreaterOrEqual(0);

            return Velocity.FromFtPerS(result);
        }
    }
}
