/*
 * Classifies horizontal two-phase flow into a FlowRegime by mapping gas and liquid quantities onto
 * Baker coordinates x and y, then running a fixed sequence of boundary tests. Every Predict
 * overload ends in DetermineFlowRegime. The rate overloads first turn rate times density over pipe
 * area into a flux, while the mass-flux overloads take the flux directly. Both paths scale by
 * lambda and psi, which are built from the fluid properties against fixed air and water reference
 * values. The MaterialStream overloads only read surface tension from the stream and forward to
 * the primitive overloads.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Process;

namespace Mimebex.Engineering.SF.Pipeline.FlowRegime
{
    /// <summary>
    /// Implements Baker Map for horizontal two-phase flow regime pattern prediction.
    /// </summary>
    public static class BakerMap
    {
        /// <summary>
        /// Reference properties that lambda and psi divide by; a fluid matching them gives lambda =
        /// 1 and psi = 1, so x and y equal the raw fluxes.
        /// </summary>
        private const double RhoAir = 0.075;
        private const double RhoWater = 62.4;
        private const double MuWater = 1.0;
        private const double SigmaWater = 73.0;

        /// <summary>
        /// Validates before any arithmetic, so zero rates pass, but a non-positive diameter,
        /// density, tension or viscosity throws ArgumentOutOfRangeException.
        /// </summary>
        public static FlowRegime Predict(
            double gasRate,
            double liquidRate,
            double pipeDiameter,
            double gasDensity,
            double liquidDensity,
            double surfaceTension,
            double liquidViscosity)
        {
            ValidateInputs(gasRate, liquidRate, pipeDiameter, gasDensity,
                          liquidDensity, surfaceTension, liquidViscosity);

            double area = Math.PI * pipeDiameter * pipeDiameter / 4.0;
            // Both values are rate times density over flow area, the same flux quantity
            // PredictFromMassFlux accepts directly, so the two paths agree when given equivalent
            // inputs.
            double superficialGasVelocity = gasRate * gasDensity / area;
            double superficialLiquidVelocity = liquidRate * liquidDensity / area;

            double lambda = CalculateLambda(gasDensity, liquidDensity);
            double psi = CalculatePsi(surfaceTension, liquidViscosity, liquidDensity);

            // x uses lambda only and y uses psi/lambda; for example lambda = 2, psi = 3 and both
            // fluxes 10 give x = 5 and y = 15.
            double x = superficialGasVelocity / lambda;
            double y = superficialLiquidVelocity * psi / lambda;

            return DetermineFlowRegime(x, y);
        }

        /// <summary>
        /// Takes surface tension from the stream in dynes/cm and otherwise behaves exactly like the
        /// primitive overload, including its validation.
        /// </summary>
        public static FlowRegime Predict(
            double gasRate,
            double liquidRate,
            double pipeDiameter,
            double gasDensity,
            double liquidDensity,
            MaterialStream stream,
            double liquidViscosity)
        {
            return Predict(
                gasRate,
                liquidRate,
                pipeDiameter,
                gasDensity,
                liquidDensity,
                TensionDynesPerCm(stream),
                liquidViscosity);
        }

        public static FlowRegime PredictFromMassFlux(
            double gasMassFlux,
            double liquidMassFlux,
            double gasDensity,
            double liquidDensity,
            double surfaceTension,
            double liquidViscosity)
        {
            // Same checks as ValidateInputs minus rate and diameter, which are not needed once
            // flux is supplied.
            if (gasMassFlux < 0)
                throw new ArgumentOutOfRangeException(nameof(gasMassFlux), "Gas mass flux cannot be negative.");
            if (liquidMassFlux < 0)
                throw new ArgumentOutOfRangeException(nameof(liquidMassFlux), "Liquid mass flux cannot be negative.");
            if (gasDensity <= 0)
                throw new ArgumentOutOfRangeException(nameof(gasDensity), "Gas density must be positive.");
            if (liquidDensity <= 0)
                throw new ArgumentOutOfRangeException(nameof(liquidDensity), "Liquid density must be positive.");
            if (surfaceTension <= 0)
                throw new ArgumentOutOfRangeException(nameof(surfaceTension), "Surface tension must be positive.");
            if (liquidViscosity <= 0)
                throw new ArgumentOutOfRangeException(nameof(liquidViscosity), "Liquid viscosity must be positive.");

            double lambda = CalculateLambda(gasDensity, liquidDensity);
            double psi = CalculatePsi(surfaceTension, liquidViscosity, liquidDensity);

            double x = gasMassFlux / lambda;
            double y = liquidMassFlux * psi / lambda;

            return DetermineFlowRegime(x, y);
        }

        public static FlowRegime PredictFromMassFlux(
            double gasMassFlux,
            double liquidMassFlux,
            double gasDensity,
            double liquidDensity,
            MaterialStream stream,
            double liquidViscosity)
        {
            return PredictFromMassFlux(
                gasMassFlux,
                liquidMassFlux,
                gasDensity,
                liquidDensity,
                TensionDynesPerCm(stream),
                liquidViscosity);
        }

        /// <summary>
        /// Geometric mean of the gas-to-air and liquid-to-water density ratios; gasDensity 0.3 and
        /// liquidDensity 62.4 give sqrt(4 × 1) = 2.
        /// </summary>
        public static double CalculateLambda(double gasDensity, double liquidDensity)
        {
            return Math.Sqrt((gasDensity / RhoAir) * (liquidDensity / RhoWater));
        }

        /// <summary>
        /// Multiplies a water-to-liquid surface tension ratio by the cube root of relative
        /// viscosity times the squared water-to-liquid density ratio; inputs are not checked here,
        /// so callers validate first.
        /// </summary>
        public static double CalculatePsi(double surfaceTension, double liquidViscosity, double liquidDensity)
        {
            double sigmaTerm = SigmaWater / surfaceTension;
            double muTerm = (liquidViscosity / MuWater) * Math.Pow(RhoWater / liquidDensity, 2);
            return sigmaTerm * Math.Pow(muTerm, 1.0 / 3.0);
        }

        /// <summary>
        /// Tests run in a fixed order and the first match wins, so dispersed takes precedence over
        /// annular and bubble over plug; a point matching no region falls to slug, for example x =
        /// 15, y = 10.
        /// </summary>
        public static FlowRegime DetermineFlowRegime(double x, double y)
        {
            // No-flow boundaries. Dividing by zero would yield NaN, and NaN thresholds
            // compare false in every branch, wrongly falling through to slug flow.
            if (x <= 0 && y <= 0)
                return FlowRegime.Stratified;

            if (x <= 0)
                return y > 100 ? FlowRegime.Bubble : FlowRegime.Stratified;

            if (y <= 0)
                return x > 100 ? FlowRegime.Annular : FlowRegime.Stratified;

            if (x > 1 && y > 23000 * Math.Pow(x, -0.17))
                return FlowRegime.Dispersed;

            // At x = 200 the annular boundary is 10000 × 200^-0.4 ≈ 1202, so y = 500 is annular,
            // while the dispersed limit there is about 9340.
            if (x > 100)
            {
                double annularBoundary = 10000 * Math.Pow(x, -0.4);
                if (y < annularBoundary)
                    return FlowRegime.Annular;
            }

            if (x < 10 && y < 2)
                return FlowRegime.Stratified;

            if (x >= 10 && x < 100 && y < 4)
                return FlowRegime.Wavy;

            if (x < 10 && y > 200)
                return FlowRegime.Bubble;

            // Because bubble is tested first, plug only covers y up to 200, and for 10 ≤ x < 20
            // with y above 200 no region matches and the result is slug.
            if (x < 20 && y > 50 && y <= 200)
                return FlowRegime.Plug;

            return FlowRegime.Slug;
        }

        /// <summary>
        /// Rates may be zero, which DetermineFlowRegime maps to its no-flow branches; every other
        /// quantity must be strictly positive.
        /// </summary>
        private static void ValidateInputs(
            double gasRate,
            double liquidRate,
            double pipeDiameter,
            double gasDensity,
            double liquidDensity,
            double surfaceTension,
            double liquidViscosity)
        {
            if (gasRate < 0)
                throw new ArgumentOutOfRangeException(nameof(gasRate), "Gas rate cannot be negative.");
            if (liquidRate < 0)
                throw new ArgumentOutOfRangeException(nameof(liquidRate), "Liquid rate cannot be negative.");
            if (pipeDiameter <= 0)
                throw new ArgumentOutOfRangeException(nameof(pipeDiameter), "Pipe diameter must be positive.");
            if (gasDensity <= 0)
                throw new ArgumentOutOfRangeException(nameof(gasDensity), "Gas density must be positive.");
            if (liquidDensity <= 0)
                throw new ArgumentOutOfRangeException(nameof(liquidDensity), "Liquid density must be positive.");
            if (surfaceTension <= 0)
                throw new ArgumentOutOfRangeException(nameof(surfaceTension), "Surface tension must be positive.");
            if (liquidViscosity <= 0)
                throw new ArgumentOutOfRangeException(nameof(liquidViscosity), "Liquid viscosity must be positive.");
        }

        /// <summary>
        /// Throws ArgumentNullException for a null stream, then converts the stream's interfacial
        /// tension from newtons per metre into the dynes per centimetre that CalculatePsi compares
        /// with SigmaWater.
        /// </summary>
        private static double TensionDynesPerCm(MaterialStream stream)
        {
            ArgumentNullException.ThrowIfNull(stream);
            return InterfacialTension.FromNewtonPerMetre(stream.InterfacialTension).DynesPerCm;
        }
    }
}
