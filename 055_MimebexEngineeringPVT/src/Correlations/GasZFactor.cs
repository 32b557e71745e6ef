/*
 * Computes the gas compressibility factor Z from reduced pressure and reduced temperature using
 * two correlations. The Dranchuk-Abou-Kassem path first checks the inputs against bounds. It then
 * builds the coefficients that depend only on temperature and solves the implicit equation z =
 * Z(reduced density(z)). The solve uses a Newton loop and falls back to a bracketed root finder on
 * [0.1, 5]. Variants start from gas gravity and absolute conditions, take a reduced density
 * directly, or swap in the nitrogen-dome temperature range, while Brill-Beggs is a closed form
 * with no iteration. Every method returning a GasCompressibilityFactor checks it against
 * ZFactorBounds.Gas before wrapping it.
 */
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Numerics.RootFinding;

namespace Mimebex.Engineering.PVT.Correlations;

/// <summary>
/// Provides correlations for the Z-factor (gas compressibility factor) of natural gases under varying conditions.
/// </summary>
/// <remarks>The GasZFactor class includes static methods that implement several industry-standard and
/// engineering correlations for estimating the Z-factor of hydrocarbon gases. These methods are commonly used in
/// petroleum engineering to calculate gas reservoir properties, gas volume factor, and compressibility based on
/// reduced pressure and temperature. All methods are stateless and thread-safe.</remarks>
public static class GasZFactor
{
    /// <summary>
    /// Alternative reduced-temperature range, from 1 to a fixed upper limit, that the
    /// ForNitrogenDome entry points pass instead of ReducedPropertyBounds.Temperature; Dmnl is the
    /// value checked.
    /// </summary>
    public static readonly MeasureBounds<GasReducedTemperature> NitrogenDomeReducedTemperature = new(
        Name: "Nitrogen dome reduced temperature",
        Measure: static t => t.Dmnl,
        Unit: "-",
        Min: 1,
        Max: 5.105080119739391D);

    /// <summary>
    /// Uses the default reduced-temperature bounds, so a Tpr accepted by the nitrogen-dome variant
    /// may be rejected here, and the reverse.
    /// </summary>
    public static GasCompressibilityFactor ByDranchukAbouKassem(
        GasReducedPressure Ppr,
        GasReducedTemperature Tpr)
    {
        return EvaluateDranchukAbouKassem(Ppr, Tpr, ReducedPropertyBounds.Temperature);
    }

    public static GasCompressibilityFactor ByDranchukAbouKassemForNitrogenDome(
        GasReducedPressure Ppr,
        GasReducedTemperature Tpr)
    {
        return EvaluateDranchukAbouKassem(Ppr, Tpr, NitrogenDomeReducedTemperature);
    }

    /// <summary>
    /// Only Z and Tpr are checked for positivity, which keeps the division defined; Ppr is not
    /// validated. Example: Ppr = 2, Tpr = 1.5, Z = 0.9 gives 0.54 / 1.35 = 0.4.
    /// </summary>
    public static double DranchukAbouKassemReducedDensity(
        GasReducedPressure Ppr,
        GasReducedTemperature Tpr,
        GasCompressibilityFactor Z)
    {
        if (Z.Dmnl <= 0)
        {
            throw new ArgumentException(
                "Z factor must be positive.",
                nameof(Z));
        }

        if (Tpr.Dmnl <= 0)
        {
            throw new ArgumentException(
                "Reduced temperature must be positive.",
                nameof(Tpr));
        }

        return (0.27 * Ppr.Dmnl) / (Z.Dmnl * Tpr.Dmnl);
    }

    /// <summary>
    /// Evaluates Z explicitly at a known reduced density, skipping the iterative solve entirely.
    /// </summary>
    public static GasCompressibilityFactor ByDranchukAbouKassemAtReducedDensity(
        double reducedDensity,
        GasReducedTemperature Tpr)
    {
        return EvaluateAtReducedDensity(
            reducedDensity,
            Tpr,
            ReducedPropertyBounds.Temperature);
    }

    public static GasCompressibilityFactor ByDranchukAbouKassemAtReducedDensityForNitrogenDome(
        double reducedDensity,
        GasReducedTemperature Tpr)
    {
        return EvaluateAtReducedDensity(
            reducedDensity,
            Tpr,
            NitrogenDomeReducedTemperature);
    }

    /// <summary>
    /// Converts gas gravity to pseudo-critical temperature and pressure by Sutton, forms the
    /// reduced values, and then delegates to the default-bounds solve.
    /// </summary>
    public static GasCompressibilityFactor ByDranchukAbouKassem(
        GasSpecificGravity SGgas,
        Pressure P,
        Temperature T)
    {
        Temperature Tpc = GasPseudoCriticalTemperature.BySutton(SGgas);
        GasReducedTemperature Tpr = GasReducedTemperature.Tr(T, Tpc);
        
        Pressure Ppc = GasPseudoCriticalPressure.BySutton(SGgas);
        GasReducedPressure Ppr = GasReducedPressure.Pr(P, Ppc);

        return ByDranchukAbouKassem(Ppr, Tpr);
    }

    private static GasCompressibilityFactor EvaluateDranchukAbouKassem(
        GasReducedPressure Ppr,
        GasReducedTemperature Tpr,
        MeasureBounds<GasReducedTemperature> reducedTemperatureBounds)
    {
        ReducedPropertyBounds.Pressure.Validate(Ppr, nameof(Ppr));
        reducedTemperatureBounds.Validate(Tpr, nameof(Tpr));

        // Coefficients depend only on Tpr, so they are built once here and reused for every
        // residual evaluation in the solve.
        DranchukAbouKassemCoefficients coefficients = DranchukAbouKassemCoefficients.At(Tpr.Dmnl);
        double z = SolveDranchukAbouKassem(Ppr.Dmnl, Tpr.Dmnl, coefficients);

        ZFactorBounds.Gas.Validate(z, "result");
        return GasCompressibilityFactor.From(z);
    }

    /// <summary>
    /// Accepts precomputed coefficients so a caller can reuse them across several pressures at one
    /// temperature. It always applies the default temperature bounds and does not check that the
    /// coefficients match Tpr.
    /// </summary>
    internal static GasCompressibilityFactor ByDranchukAbouKassem(
        GasReducedPressure Ppr,
        GasReducedTemperature Tpr,
        DranchukAbouKassemCoefficients coefficients)
    {
        ReducedPropertyBounds.Pressure.Validate(Ppr, nameof(Ppr));
        ReducedPropertyBounds.Temperature.Validate(Tpr, nameof(Tpr));

        double z = SolveDranchukAbouKassem(Ppr.Dmnl, Tpr.Dmnl, coefficients);

        ZFactorBounds.Gas.Validate(z, "result");
        return GasCompressibilityFactor.From(z);
    }

    /// <summary>
    /// Newton on f(z) = z − Z(ρ(z)) starting at z = 1. It returns when |f| &lt; 1e-6, preferring
    /// the new step if that step stays in [0.1, 5]. A step leaving that range, including a NaN or
    /// infinite step from a zero derivative, ends Newton, as do 12 iterations without convergence.
    /// In either case the root is then searched for between 0.1 and 5.
    /// </summary>
    internal static double SolveDranchukAbouKassem(
        double ppr,
        double tpr,
        DranchukAbouKassemCoefficients coefficients)
    {
        double z = 1d;

        for (int iteration = 0; iteration < 12; iteration++)
        {
            double residual = DranchukAbouKassemResidual.At(
                ppr,
                tpr,
                z,
                coefficients);

            double derivative = DranchukAbouKassemResidual.Prime(
                ppr,
                tpr,
                z,
                coefficients);

            double nextZ = z - (residual / derivative);
            bool inPhysicalBracket =
                nextZ >= 0.1 &&
                nextZ <= 5d;

            // The tolerance is tested on the residual at the current z, so the returned nextZ is
            // one step beyond the point that met it.
            if (Math.Abs(residual) < 1e-6)
            {
                return inPhysicalBracket ? nextZ : z;
            }

            if (!inPhysicalBracket)
            {
                break;
            }

            z = nextZ;
        }

        // The struct captures ppr, tpr and the coefficients so the root finder receives a function
        // of z alone.
        DranchukAbouKassemResidual residualFunction =
            new(ppr, tpr, coefficients);

        // Brent through the public bracketing entry point (the struct-generic Brent of
        // Mimebex.Numerics is internal to that assembly).
        return Solver.FindRoot(
                residualFunction.At,
                0.1,
                5d,
                new SolverOptions { Tolerance = 1e-6 })
            .ValueOrThrow();
    }

    /// <summary>
    /// C1, C2 and C3 are the density-polynomial coefficients and Tpr3 is Tpr cubed, stored for the
    /// exponential term. A10 and A11 are struct constants because Z and ZPrime need them after
    /// construction.
    /// </summary>
    internal readonly record struct DranchukAbouKassemCoefficients(
        double C1,
        double C2,
        double C3,
        double Tpr3)
    {
        private const double A10 = 0.6134;
        private const double A11 = 0.7210;

        public static DranchukAbouKassemCoefficients At(double tpr)
        {
            const double A1 = 0.3265;
            const double A2 = -1.0700;
            const double A3 = -0.5339;
            const double A4 = 0.01569;
            const double A5 = -0.05165;
            const double A6 = 0.5475;
            const double A7 = -0.7361;
            const double A8 = 0.1844;
            const double A9 = 0.1056;

            double tpr2 = tpr * tpr;
            double tpr3 = tpr2 * tpr;
            double tpr4 = tpr3 * tpr;
            double tpr5 = tpr4 * tpr;

            // C1 uses inverse powers of Tpr up to the fifth; C2 and C3 share the A7/tpr + A8/tpr²
            // group, with C3 scaled by A9.
            double c1 = A1 + (A2 / tpr) + (A3 / tpr3) +
                        (A4 / tpr4) + (A5 / tpr5);

            double c2 = A6 + (A7 / tpr) + (A8 / tpr2);
            double c3 = A9 * ((A7 / tpr) + (A8 / tpr2));

            return new DranchukAbouKassemCoefficients(
                c1,
                c2,
                c3,
                tpr3);
        }

        /// <summary>
        /// Z as a function of reduced density: 1 + C1ρ + C2ρ² − C3ρ⁵ plus an exponentially damped
        /// ρ² term divided by Tpr³.
        /// </summary>
        public double Z(double ro)
        {
            double ro2 = ro * ro;
            double ro5 = ro2 * ro2 * ro;

            double exponentialTerm =
                (A10 * (1d + A11 * ro2) * (ro2 / Tpr3) *
                 Math.Exp(-A11 * ro2));

            return 1d + (C1 * ro) + (C2 * ro2) - (C3 * ro5) +
                   exponentialTerm;
        }

        /// <summary>
        /// Exact derivative of Z with respect to ρ. Differentiating the exponential term gives
        /// (A10/Tpr³)·2ρ·e^(−A11ρ²)·(1 + A11ρ² − A11²ρ⁴), matching Z above.
        /// </summary>
        public double ZPrime(double ro)
        {
            double ro2 = ro * ro;
            double ro4 = ro2 * ro2;

            double exponentialTerm =
                (A10 / Tpr3) *
                2d * ro * Math.Exp(-A11 * ro2) *
                (1d + A11 * ro2 - (A11 * A11 * ro4));

            return C1 + (2d * C2 * ro) - (5d * C3 * ro4) + exponentialTerm;
        }
    }

    private readonly struct DranchukAbouKassemResidual(
        double ppr,
        double tpr,
        DranchukAbouKassemCoefficients coefficients)
    {
        private readonly double reducedPressure = ppr;

        private readonly double reducedTemperature = tpr;

        private readonly DranchukAbouKassemCoefficients dakCoefficients = coefficients;

        public double At(double z)
        {
            return At(
                this.reducedPressure,
                this.reducedTemperature,
                z,
                this.dakCoefficients);
        }

        public static double At(
            double ppr,
            double tpr,
            double z,
            DranchukAbouKassemCoefficients coefficients)
        {
            // Reduced density is recomputed from the trial z on every call, which is what makes
            // the equation implicit.
            double reducedDensity = (0.27 * ppr) / (z * tpr);

            return z - coefficients.Z(reducedDensity);
        }

        public static double Prime(
            double ppr,
            double tpr,
            double z,
            DranchukAbouKassemCoefficients coefficients)
        {
            double reducedDensity = (0.27 * ppr) / (z * tpr);

            // dρ/dz = −0.27·ppr/(z²·tpr), which equals −ρ/z; the chain rule then gives f'(z) = 1 −
            // ZPrime(ρ)·dρ/dz.
            double dRhoRDz =
                (-0.27 * ppr) / (z * z * tpr);

            return 1d - (coefficients.ZPrime(reducedDensity) * dRhoRDz);
        }
    }

    private static GasCompressibilityFactor EvaluateAtReducedDensity(
        double reducedDensity,
        GasReducedTemperature Tpr,
        MeasureBounds<GasReducedTemperature> reducedTemperatureBounds)
    {
        // A zero or negative density is rejected before any coefficients are built.
        if (reducedDensity <= 0)
        {
            throw new ArgumentException(
                "Reduced density must be positive.",
                nameof(reducedDensity));
        }

        reducedTemperatureBounds.Validate(
            Tpr,
            nameof(Tpr));

        DranchukAbouKassemCoefficients coefficients =
            DranchukAbouKassemCoefficients.At(Tpr.Dmnl);

        double z = coefficients.Z(reducedDensity);

        ZFactorBounds.Gas.Validate(z, "result");

        return GasCompressibilityFactor.From(z);
    }

    /// <summary>
    /// Explicit correlation with no iteration: A, B, C and D depend only on Tpr, and E = 10^C is
    /// always positive.
    /// </summary>
    public static GasCompressibilityFactor ByBrillBeggs(
        GasReducedPressure Ppr,
        GasReducedTemperature Tpr)
    {
        ReducedPropertyBounds.Pressure.Validate(
            Ppr,
            nameof(Ppr));

        ReducedPropertyBounds.Temperature.Validate(
            Tpr,
            nameof(Tpr));

        double A =
            (1.39 * Math.Sqrt(Tpr.Dmnl - 0.92)) -
            (0.36 * Tpr.Dmnl) - 0.101;

        double B =
            0.132 - (0.32 * Math.Log10(Tpr.Dmnl));

        double C =
            0.3106 -
            (0.49 * Tpr.Dmnl) +
            (0.1824 * Tpr.Dmnl * Tpr.Dmnl);

        double D =
            9d * (Tpr.Dmnl - 1d);

        double E = Math.Pow(10, C);

        // This local named Z is the exponent applied inside exp in the final formula, not the
        // returned factor. The 10^D divisor shrinks the Ppr⁶ term as Tpr rises above 1.
        double Z =
            ((0.62 - 0.23 * Tpr.Dmnl) * Ppr.Dmnl) +
            (
                ((0.066 / (Tpr.Dmnl - 0.86)) - 0.037) *
                Ppr.Dmnl * Ppr.Dmnl) +
            (0.32 *
             Math.Pow(Ppr.Dmnl, 6d) /
             Math.Pow(10d, D));

        // As Ppr tends to 0, the exponent tends to 0 and Ppr^E tends to 0 because E > 0. The
        // result therefore tends to A + (1 − A) = 1.
        double zFactor =
            A +
            ((1d - A) / Math.Exp(Z)) +
            B * Math.Pow(Ppr.Dmnl, E);

        ZFactorBounds.Gas.Validate(
            zFactor,
            "result");

        return GasCompressibilityFactor.From(zFactor);
    }
}
