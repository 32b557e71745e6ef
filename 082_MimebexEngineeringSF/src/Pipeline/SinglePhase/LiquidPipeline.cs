using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SF.Pipeline.SinglePhase
{
    /// <summary>
    /// Provides calculations for single-phase liquid flow through pipelines.
    /// Implements standard fluid mechanics equations for incompressible flow.
    /// </summary>
    public static class LiquidPipeline
    {
        /// <summary>
        /// Unit conversion constant for field units (oil field).
        /// </summary>
        private const double FieldUnitConstant = 1.8386580118418282e-07;

        /// <summary>
        /// Reynolds number coefficient for field units.
        /// </summary>
        private const double ReynoldsCoefficient = 1.48;

        /// <summary>
        /// Critical Reynolds number for laminar-turbulent transition.
        /// </summary>
        private const double LaminarThreshold = 2100;

        /// <summary>
        /// Calculates pressure drop for liquid flow in a pipe using field units.
        /// </summary>
        /// <param name="liquidRate">Liquid rate (bbl/day).</param>
        /// <param name="liquidDensity">Liquid density (lbm/ft³).</param>
        /// <param name="liquidViscosity">Liquid viscosity (cP).</param>
        /// <param name="pipeLength">Pipe length (ft).</param>
        /// <param name="pipeDiameter">Pipe diameter (in).</param>
        /// <param name="relativeRoughness">Relative roughness ε/D (default 0.0006).</param>
        /// <returns>Pressure drop (psi).</returns>
        public static double PressureDrop(
            double liquidRate,
            double liquidDensity,
            double liquidViscosity,
            double pipeLength,
            double pipeDiameter,
            double relativeRoughness = 0.0006)
        {
            // Roughness is checked against the shared roughness bounds, while the other inputs
            // only need a sign check.
            ValidateInputs(liquidRate, liquidDensity, liquidViscosity, pipeLength, pipeDiameter, relativeRoughness);

            // No flow means no friction loss. Returning here keeps a zero Reynolds number out of
            // the friction step.
            if (liquidRate == 0)
                return 0;

            // Calculate Reynolds number
            double reynolds = ReynoldsNumber(liquidRate, liquidDensity, pipeDiameter, liquidViscosity);

            // Calculate Moody friction factor
            double frictionFactor = MoodyFrictionFactor(reynolds, relativeRoughness);

            // Calculate pressure drop
            return FieldUnitConstant * frictionFactor * liquidDensity * pipeLength * liquidRate * liquidRate / Math.Pow(pipeDiameter, 5.0);
        }

        /// <summary>
        /// Calculates pressure drop for liquid flow with a specific friction correlation.
        /// </summary>
        /// <param name="liquidRate">Liquid rate (bbl/day).</param>
        /// <param name="liquidDensity">Liquid density (lbm/ft³).</param>
        /// <param name="liquidViscosity">Liquid viscosity (cP).</param>
        /// <param name="pipeLength">Pipe length (ft).</param>
        /// <param name="pipeDiameter">Pipe diameter (in).</param>
        /// <param name="relativeRoughness">Relative roughness ε/D (default 0.0006).</param>
        /// <param name="correlation">Friction factor correlation to use.</param>
        /// <returns>Pressure drop (psi).</returns>
        public static double PressureDrop(
            double liquidRate,
            double liquidDensity,
            double liquidViscosity,
            double pipeLength,
            double pipeDiameter,
            double relativeRoughness,
            FrictionCorrelation correlation)
        {
            ValidateInputs(liquidRate, liquidDensity, liquidViscosity, pipeLength, pipeDiameter, relativeRoughness);

            if (liquidRate == 0)
                return 0;

            double reynolds = ReynoldsNumber(liquidRate, liquidDensity, pipeDiameter, liquidViscosity);
            // FrictionFactor returns the Moody value for every correlation, so the same constant
            // applies as in the default overload.
            double frictionFactor = FrictionFactor(reynolds, relativeRoughness, correlation);

            // Δp = C·f·ρ·L·q²/d⁵ with the Moody f. Example: f = 0.02, ρ = 62.4, L = 1000 ft, q =
            // 1000 bbl/d and d = 4 in give about 0.224 psi. Doubling q gives four times the drop,
            // and halving d gives 32 times.
            return FieldUnitConstant * frictionFactor * liquidDensity * pipeLength * liquidRate * liquidRate / Math.Pow(pipeDiameter, 5.0);
        }

        /// <summary>
        /// Calculates downstream pressure given upstream pressure and flow rate.
        /// </summary>
        /// <param name="inletPressure">Inlet pressure (psia).</param>
        /// <param name="liquidRate">Liquid rate (bbl/day).</param>
        /// <param name="liquidDensity">Liquid density (lbm/ft³).</param>
        /// <param name="liquidViscosity">Liquid viscosity (cP).</param>
        /// <param name="pipeLength">Pipe length (ft).</param>
        /// <param name="pipeDiameter">Pipe diameter (in).</param>
        /// <param name="relativeRoughness">Relative roughness ε/D.</param>
        /// <param name="elevationChange">Elevation change (ft, positive = rise).</param>
        /// <returns>Outlet pressure (psia).</returns>
        public static double OutletPressure(
            double inletPressure,
            double liquidRate,
            double liquidDensity,
            double liquidViscosity,
            double pipeLength,
            double pipeDiameter,
            double relativeRoughness = 0.0006,
            double elevationChange = 0)
        {
            // Only the inlet pressure is checked here; PressureDrop validates the rest. The
            // elevation change may have either sign, and the result is returned as computed.
            Validate.That(inletPressure, nameof(inletPressure))
                .IsPositive();

            double pressureDrop = PressureDrop(
                liquidRate, liquidDensity, liquidViscosity,
                pipeLength, pipeDiameter, relativeRoughness);

            // Static head ρ·Δz/144 turns lbm/ft³ times ft into psi. Example: 62.4 lbm/ft³ over a
            // 100 ft rise is about 43.3 psi. A rise lowers the outlet pressure and a negative
            // change raises it.
            double elevationPressure = liquidDensity * elevationChange / 144.0; // Convert ft to psi

            return inletPressure - pressureDrop - elevationPressure;
        }

        /// <summary>
        /// Calculates upstream pressure given downstream pressure and flow rate.
        /// </summary>
        /// <param name="outletPressure">Outlet pressure (psia).</param>
        /// <param name="liquidRate">Liquid rate (bbl/day).</param>
        /// <param name="liquidDensity">Liquid density (lbm/ft³).</param>
        /// <param name="liquidViscosity">Liquid viscosity (cP).</param>
        /// <param name="pipeLength">Pipe length (ft).</param>
        /// <param name="pipeDiameter">Pipe diameter (in).</param>
        /// <param name="relativeRoughness">Relative roughness ε/D.</param>
        /// <param name="elevationChange">Elevation change (ft, positive = rise).</param>
        /// <returns>Inlet pressure (psia).</returns>
        public static double InletPressure(
            double outletPressure,
            double liquidRate,
            double liquidDensity,
            double liquidViscosity,
            double pipeLength,
            double pipeDiameter,
            double relativeRoughness = 0.0006,
            double elevationChange = 0)
        {
            // Outlet pressure may be zero here, whereas OutletPressure requires a strictly
            // positive inlet.
            Validate.That(outletPressure, nameof(outletPressure))
                .IsNonNegative();

            double pressureDrop = PressureDrop(
                liquidRate, liquidDensity, liquidViscosity,
                pipeLength, pipeDiameter, relativeRoughness);

            double elevationPressure = liquidDensity * elevationChange / 144.0;

            // Adds back the same friction and head terms that OutletPressure subtracts, so for
            // equal inputs the two invert each other up to rounding.
            return outletPressure + pressureDrop + elevationPressure;
        }

        /// <summary>
        /// Calculates the liquid flow rate for a given pressure drop (iterative solution).
        /// </summary>
        /// <param name="pressureDrop">Pressure drop (psi).</param>
        /// <param name="liquidDensity">Liquid density (lbm/ft³).</param>
        /// <param name="liquidViscosity">Liquid viscosity (cP).</param>
        /// <param name="pipeLength">Pipe length (ft).</param>
        /// <param name="pipeDiameter">Pipe diameter (in).</param>
        /// <param name="relativeRoughness">Relative roughness ε/D.</param>
        /// <returns>Liquid rate (bbl/day).</returns>
        public static double FlowRate(
            double pressureDrop,
            double liquidDensity,
            double liquidViscosity,
            double pipeLength,
            double pipeDiameter,
            double relativeRoughness = 0.0006)
        {
            Validate.That(pressureDrop, nameof(pressureDrop))
                .IsNonNegative();
            Validate.That(liquidDensity, nameof(liquidDensity))
                .IsPositive();
            Validate.That(liquidViscosity, nameof(liquidViscosity))
                .IsPositive();
            Validate.That(pipeLength, nameof(pipeLength))
                .IsPositive();
            Validate.That(pipeDiameter, nameof(pipeDiameter))
                .IsPositive();
            Validate.That(relativeRoughness, nameof(relativeRoughness))
                .IsNonNegative();

            // Zero drop means zero rate. Returning here also keeps the first guess and the
            // relative error below from dividing by zero.
            if (pressureDrop == 0)
                return 0;

            // Initial guess assuming a friction factor of 0.02
            double physicalConstant = FieldUnitConstant * 0.02 * liquidDensity * pipeLength / Math.Pow(pipeDiameter, 5.0);
            // Inverts Δp = K·q² for a fixed friction factor. Example: the 0.224 psi case above
            // gives back about 1000 bbl/d.
            double initialGuess = Math.Sqrt(pressureDrop / physicalConstant);

            // Fixed-point iteration on the friction factor
            double rate = initialGuess;
            const int maxIterations = 50;

            for (int iter = 0; iter < maxIterations; iter++)
            {
                // Each pass recomputes the Reynolds number from the current rate, so the friction
                // factor follows the regime that rate implies.
                double reynolds = ReynoldsNumber(rate, liquidDensity, pipeDiameter, liquidViscosity);
                // Always Chen through MoodyFrictionFactor; this inverse takes no correlation
                // choice.
                double frictionFactor = MoodyFrictionFactor(reynolds, relativeRoughness);
                double newRate = Math.Sqrt(pressureDrop / (FieldUnitConstant * frictionFactor * liquidDensity * pipeLength / Math.Pow(pipeDiameter, 5.0)));

                // Relative change. The rate stays positive because the drop is positive and the
                // friction factor is positive for any nonzero rate.
                double error = Math.Abs(newRate - rate) / rate;
                if (error < 1e-6)
                    return newRate;

                rate = newRate;
            }

            // Reached only after 50 passes without meeting the tolerance; the last iterate is
            // returned.
            return rate;
        }

        /// <summary>
        /// Calculates Reynolds number for liquid flow.
        /// </summary>
        /// <param name="liquidRate">Liquid rate (bbl/day).</param>
        /// <param name="liquidDensity">Liquid density (lbm/ft³).</param>
        /// <param name="pipeDiameter">Pipe diameter (in).</param>
        /// <param name="liquidViscosity">Dynamic viscosity (cP).</param>
        /// <returns>Reynolds number (dimensionless).</returns>
        public static double ReynoldsNumber(
            double liquidRate,
            double liquidDensity,
            double pipeDiameter,
            double liquidViscosity)
        {
            Validate.That(liquidRate, nameof(liquidRate))
                .IsNonNegative();
            Validate.That(liquidDensity, nameof(liquidDensity))
                .IsPositive();
            Validate.That(pipeDiameter, nameof(pipeDiameter))
                .IsPositive();
            Validate.That(liquidViscosity, nameof(liquidViscosity))
                .IsPositive();

            // Zero flow gives Re = 0, which the friction methods treat as no flow instead of
            // dividing by it.
            if (liquidRate == 0)
                return 0;

            // Re = 1.48·q·ρ/(d·μ) in field units. Example: 1000 bbl/d, 62.4 lbm/ft³, 4 in and 1 cP
            // give about 23,100, well above the laminar limit.
            return ReynoldsCoefficient * liquidRate * liquidDensity / (pipeDiameter * liquidViscosity);
        }

        /// <summary>
        /// Determines if flow is laminar based on Reynolds number.
        /// </summary>
        /// <param name="reynoldsNumber">Reynolds number.</param>
        /// <returns>True if flow is laminar (Re &lt; 2100), false if turbulent.</returns>
        public static bool IsLaminar(double reynoldsNumber)
        {
            // This is the same limit the friction methods use to switch to f = 16/Re. A Reynolds
            // number of exactly 2100 counts as turbulent.
            return reynoldsNumber < LaminarThreshold;
        }

        /// <summary>
        /// Determines the flow regime based on Reynolds number.
        /// </summary>
        /// <param name="reynoldsNumber">Reynolds number.</param>
        /// <returns>Flow regime classification.</returns>
        public static string FlowRegime(double reynoldsNumber)
        {
            // The transitional band is only a label. The friction methods apply the turbulent
            // correlation from 2100 upward.
            return reynoldsNumber < LaminarThreshold ? "Laminar" :
                   reynoldsNumber < 4000.0 ? "Transitional" :
                   "Turbulent";
        }

        /// <summary>
        /// Calculates the Moody friction factor using Chen's formula (default).
        /// </summary>
        /// <param name="reynoldsNumber">Reynolds number.</param>
        /// <param name="relativeRoughness">Relative roughness ε/D.</param>
        /// <returns>Moody friction factor (dimensionless).</returns>
        public static double MoodyFrictionFactor(double reynoldsNumber, double relativeRoughness)
        {
            // Moody is four times Fanning, so the laminar range gives 64/Re. The turbulent part is
            // always Chen.
            return 4.0 * FanningFrictionFactor(reynoldsNumber, relativeRoughness);
        }

        /// <summary>
        /// Calculates the Fanning friction factor.
        /// </summary>
        /// <param name="reynoldsNumber">Reynolds number.</param>
        /// <param name="relativeRoughness">Relative roughness ε/D.</param>
        /// <returns>Fanning friction factor (dimensionless).</returns>
        public static double FanningFrictionFactor(double reynoldsNumber, double relativeRoughness)
        {
            Validate.That(reynoldsNumber, nameof(reynoldsNumber))
                .IsNonNegative();
            Validate.That(relativeRoughness, nameof(relativeRoughness))
                .IsNonNegative();

            // Zero returns zero instead of the unbounded 16/Re.
            if (reynoldsNumber == 0)
                return 0;

            if (reynoldsNumber < LaminarThreshold)
            {
                // Laminar: f = 16 / Re
                return 16.0 / reynoldsNumber;
            }

            // Turbulent: Use Chen's formula (accurate for smooth and rough pipes)
            return ChenFrictionFactor(reynoldsNumber, relativeRoughness);
        }

        /// <summary>
        /// Calculates the friction factor using a specific correlation.
        /// </summary>
        /// <param name="reynoldsNumber">Reynolds number.</param>
        /// <param name="relativeRoughness">Relative roughness ε/D.</param>
        /// <param name="correlation">Friction correlation to use.</param>
        /// <returns>Moody friction factor (dimensionless).</returns>
        public static double FrictionFactor(double reynoldsNumber, double relativeRoughness, FrictionCorrelation correlation)
        {
            Validate.That(reynoldsNumber, nameof(reynoldsNumber))
                .IsNonNegative();
            Validate.That(relativeRoughness, nameof(relativeRoughness))
                .IsNonNegative();

            if (reynoldsNumber == 0)
                return 0;

            if (reynoldsNumber < LaminarThreshold)
            {
                // The laminar value is already Moody (64/Re = 4·16/Re), so it skips the ×4 applied
                // to the Fanning correlations below.
                return 64.0 / reynoldsNumber;
            }

            // Every branch returns a Fanning factor. Enum values not listed fall back to Chen.
            double fanningFactor = correlation switch
            {
                FrictionCorrelation.Chen => ChenFrictionFactor(reynoldsNumber, relativeRoughness),
                FrictionCorrelation.ColebrookWhite => ColebrookWhiteFrictionFactor(reynoldsNumber, relativeRoughness),
                FrictionCorrelation.Haaland => HaalandFrictionFactor(reynoldsNumber, relativeRoughness),
                FrictionCorrelation.SwameeJain => SwameeJainFrictionFactor(reynoldsNumber, relativeRoughness),
                _ => ChenFrictionFactor(reynoldsNumber, relativeRoughness)
            };

            return 4.0 * fanningFactor;
        }

        /// <summary>
        /// Chen's formula for Fanning friction factor (Moody = 4 × Fanning).
        /// </summary>
        private static double ChenFrictionFactor(double reynoldsNumber, double relativeRoughness)
        {
            // A smooth pipe (ε/D = 0) is treated as 1e-10; every correlation uses the same floor.
            double eps = Math.Max(relativeRoughness, 1e-10);
            double Re = reynoldsNumber;

            double A = eps / 3.7065;
            double B = Math.Pow(eps, 1.1098) / 2.8257 + Math.Pow(7.149 / Re, 0.8981);
            double C = (5.0452 / Re) * Math.Log10(B);
            // Example: Re = 23,100 and ε/D = 0.0006 give A ≈ 1.62e-4, B ≈ 8.0e-4, C ≈ -6.8e-4 and
            // ra ≈ 12.3. That is Fanning f ≈ 0.0066, or Moody ≈ 0.026.
            double ra = -4 * Math.Log10(A - C);

            return 1.0 / (ra * ra);
        }

        /// <summary>
        /// Colebrook-White equation (iterative solution for friction factor).
        /// </summary>
        private static double ColebrookWhiteFrictionFactor(double reynoldsNumber, double relativeRoughness)
        {
            double eps = Math.Max(relativeRoughness, 1e-10);
            double Re = reynoldsNumber;

            // Initial guess from Swamee-Jain
            double f = SwameeJainFrictionFactor(Re, eps);
            // The Swamee-Jain seed is a Fanning value, matching the Fanning form of the residual
            // below.
            const int maxIterations = 20;
            const double tolerance = 1e-10;

            for (int i = 0; i < maxIterations; i++)
            {
                double sqrtF = Math.Sqrt(f);
                double term1 = eps / 3.7 + 1.256 / (Re * sqrtF);
                // Residual of 1/√f = -4·log10(ε/3.7 + 1.256/(Re·√f)), which is zero at the
                // solution.
                double colebrook = 1.0 / sqrtF + 4.0 * Math.Log10(term1);

                // Derivative with respect to f
                double df1 = -0.628 / (Re * f * sqrtF);
                // Derivative of the residual: -½·f^-3/2 from 1/√f, plus 4/(ln10·term1) times df1,
                // the derivative of term1.
                double df2 = -0.5 / (f * sqrtF) + (4.0 / (Math.Log(10) * term1)) * df1;
                double fNew = f - colebrook / df2;

                // Ensure physically meaningful result
                fNew = Math.Max(fNew, 1e-10);

                // Absolute tolerance on f, not relative.
                if (Math.Abs(fNew - f) < tolerance)
                    return fNew;

                f = fNew;
            }

            // After 20 Newton steps without meeting the tolerance, the last value is returned.
            return f;
        }

        /// <summary>
        /// Haaland equation (explicit approximation of Colebrook-White).
        /// </summary>
        private static double HaalandFrictionFactor(double reynoldsNumber, double relativeRoughness)
        {
            double eps = Math.Max(relativeRoughness, 1e-10);
            double Re = reynoldsNumber;

            double A = Math.Pow(eps / 3.7, 1.11) + 6.9 / Re;
            // The coefficient -3.6 is twice the one in the Moody form, so this yields a Fanning
            // factor directly.
            double ra = -3.6 * Math.Log10(A);

            return 1.0 / (ra * ra);
        }

        /// <summary>
        /// Swamee-Jain equation (another explicit approximation).
        /// </summary>
        private static double SwameeJainFrictionFactor(double reynoldsNumber, double relativeRoughness)
        {
            double eps = Math.Max(relativeRoughness, 1e-10);
            double Re = reynoldsNumber;

            // Example: Re = 23,100 and ε/D = 0.0006 give A ≈ -3.08, Moody ≈ 0.0264 and Fanning ≈
            // 0.0066, close to Chen.
            double A = Math.Log10(eps / 3.7 + 5.74 / Math.Pow(Re, 0.9));

            // Swamee-Jain computes the Moody (4×Fanning) term; return Fanning to match other correlations.
            return 0.25 / (A * A) / 4.0;
        }

        /// <summary>
        /// Calculates fluid velocity from flow rate.
        /// </summary>
        /// <param name="liquidRate">Liquid rate (bbl/day).</param>
        /// <param name="pipeDiameter">Pipe diameter (in).</param>
        /// <returns>Velocity (ft/s).</returns>
        public static double Velocity(double liquidRate, double pipeDiameter)
        {
            Validate.That(liquidRate, nameof(liquidRate))
                .IsNonNegative();
            Validate.That(pipeDiameter, nameof(pipeDiameter))
                .IsPositive();

            // Convert bbl/day to ft³/s
            double q_fts = liquidRate * 5.615 / 86400.0;

            // Area
            double area = Math.PI / 4.0 * Math.Pow(pipeDiameter / 12.0, 2.0);

            // Uses 5.615 ft³ per barrel, 86400 s per day, and inches over 12 for feet. Example:
            // 1000 bbl/d in a 4 in pipe is about 0.065 ft³/s over 0.0873 ft², or about 0.74 ft/s.
            return q_fts / area;
        }

        /// <summary>
        /// Checks if velocity exceeds safe limits (erosional velocity).
        /// </summary>
        /// <param name="velocity">Velocity (ft/s).</param>
        /// <param name="liquidDensity">Liquid density (lbm/ft³).</param>
        /// <param name="cFactor">C-factor for the service (default 100).</param>
        /// <returns>True if velocity is safe, false if exceeds limits.</returns>
        public static bool IsVelocitySafe(double velocity, double liquidDensity, double cFactor = 100)
        {
            // v_e = C/√ρ, and density is not checked here. Zero density gives an infinite limit,
            // so any finite velocity passes. A negative density gives NaN, so the result is false.
            // A velocity equal to the limit counts as safe.
            double erosionLimit = cFactor / Math.Sqrt(liquidDensity);
            return velocity <= erosionLimit;
        }

        /// <summary>
        /// Calculates erosional velocity limit.
        /// </summary>
        /// <param name="liquidDensity">Liquid density (lbm/ft³).</param>
        /// <param name="cFactor">C-factor for the service.</param>
        /// <returns>Maximum allowable velocity (ft/s).</returns>
        public static double ErosionalVelocity(double liquidDensity, double cFactor = 100)
        {
            Validate.That(liquidDensity, nameof(liquidDensity))
                .IsPositive();

            // Example: C = 100 with ρ = 62.4 lbm/ft³ gives about 12.7 ft/s. The C-factor itself is
            // not checked.
            return cFactor / Math.Sqrt(liquidDensity);
        }

        /// <summary>
        /// Validates input parameters.
        /// </summary>
        private static void ValidateInputs(
            double liquidRate,
            double liquidDensity,
            double liquidViscosity,
            double pipeLength,
            double pipeDiameter,
            double relativeRoughness)
        {
            Validate.That(liquidRate, nameof(liquidRate))
                .IsNonNegative();
            Validate.That(liquidDensity, nameof(liquidDensity))
                .IsPositive();
            Validate.That(liquidViscosity, nameof(liquidViscosity))
                .IsPositive();
            Validate.That(pipeLength, nameof(pipeLength))
                .IsPositive();
            Validate.That(pipeDiameter, nameof(pipeDiameter))
                .IsPositive();
            RoughnessBounds.Any.Validate(relativeRoughness, nameof(relativeRoughness));
        }
    }
}
