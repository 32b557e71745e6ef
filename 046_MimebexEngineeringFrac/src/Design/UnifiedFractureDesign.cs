using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Frac.Validation;

namespace Mimebex.Engineering.Frac.Design;

/// <summary>
/// Equilibrium proppant-pack fracture-width estimate built on the unified
/// fracture-design (UFD) framework.
///
/// The framework expresses a fracture as proppant mass injected - not fracture
/// area - and pivots everything on one number, the dimensionless proppant
/// number N (Eq. 8.12), from which the optimum dimensionless conductivity and
/// then the fracture half-length and fracture width follow.
///
/// Scope - equilibrium width only. The UFD model's fracture width is the
/// equilibrium width of the optimum design. It is a first-order estimate and
/// not a time-dependent width.
/// </summary>
public static class UnifiedFractureDesign
{
    /// <summary>
    /// Limit of the maximum dimensionless productivity index JDmax for large
    /// proppant numbers (6/π).
    /// </summary>
    public const double MaximumDimensionlessProductivityIndexLimit = 6.0 / Math.PI;

    /// <summary>
    /// Low-proppant-number branch of Eq. 8.15: for N &lt; 0.1 the optimum
    /// conductivity is the constant 1.6.
    /// </summary>
    public const double LowProppantNumberOptimalConductivity = 1.6;

    /// <summary>
    /// Proppant number at which Eq. 8.15's lower branch meets the
    /// high-proppant-number fit, and below which only the constant applies.
    /// </summary>
    public const double BranchProppantNumber = 0.1;

    /// <summary>
    /// Proppant number above which the optimum conductivity is taken as equal to
    /// N itself.
    /// </summary>
    public const double UpperBranchProppantNumber = 10.0;

    /// <summary>
    /// Coefficients of the JDmax fit at and below N = 0.1.
    /// </summary>
    private const double JdLowBranchConstant = 0.99;
    private const double JdLowBranchLogFactor = 0.5;

    /// <summary>
    /// Coefficients of the JDmax fit above N = 0.1.
    /// </summary>
    private const double JdHighBranchIntercept = 0.423;
    private const double JdHighBranchLinear = 0.311;
    private const double JdHighBranchQuadratic = 0.089;
    private const double JdHighBranchDenominatorLinear = 0.667;
    private const double JdHighBranchDenominatorQuadratic = 0.015;

    /// <summary>
    /// Coefficients of the optimum-conductivity fit for 0.1 ≤ N ≤ 10.
    /// </summary>
    private const double CfHighBranchIntercept = -0.583;
    private const double CfHighBranchLogFactor = 1.48;
    private const double CfHighBranchDenominatorLogFactor = 0.142;

    private const double InchesPerFoot = 12.0;

    /// <summary>
    /// Bulk volume [ft3] occupied by the injected proppant mass within the
    /// net pay, scaled by the fraction of the fracture height that lies in
    /// the pay zone.
    ///
    /// proppedVolumeInPay = (mass / (SG.pr * 62.4) / (1 - phi.pp)) · (h_pay / h_fracture)
    /// </summary>
    /// <param name="proppantMass">Mass of proppant injected [lbm]</param>
    /// <param name="proppantSpecificGravity">Specific gravity of the proppant particles (dimensionless; quartz ≈ 2.65)</param>
    /// <param name="proppantPackPorosity">Porosity of the settled proppant pack (dimensionless)</param>
    /// <param name="netPayHeight">Net pay height the fracture intersects [ft]</param>
    /// <param name="fractureHeight">Total fracture height achieved [ft]</param>
    /// <returns>Bulk proppant volume in the net pay [ft3]</returns>
    public static double ProppedVolumeInPay(
        double proppantMass, double proppantSpecificGravity,
        double proppantPackPorosity,
        double netPayHeight, double fractureHeight)
    {
        UnifiedFractureDesignBounds.ProppantMass.Validate(proppantMass, nameof(proppantMass));
        GravityBounds.Proppant.Validate(proppantSpecificGravity, nameof(proppantSpecificGravity));
        FracBounds.Packing.Validate(proppantPackPorosity, nameof(proppantPackPorosity));

        FracBounds.Height.Validate(netPayHeight, nameof(netPayHeight));
        FracBounds.Height.Validate(fractureHeight, nameof(fractureHeight));

        // Equal heights are allowed and keep the full volume; a pay taller than the fracture
        // throws.
        if (netPayHeight > fractureHeight)
        {
            throw new ArgumentOutOfRangeException(nameof(netPayHeight), netPayHeight,
                $"Frac net pay height must not exceed the fracture height. Got: {netPayHeight} > {fractureHeight}");
        }

        // Mass over grain density gives grain volume, and dividing by 1 − phi gives the bulk pack
        // volume. For example, 100,000 lbm, SG 2.65, porosity 0.35 and water at 62.4 lb/ft³, with
        // a 50 ft pay in a 100 ft fracture, give about 465 cu ft.
        return (proppantMass / (proppantSpecificGravity * Density.WaterDensitySc.LbPerFt3) / (1.0 - proppantPackPorosity))
            * (netPayHeight / fractureHeight);
    }

    /// <summary>
    /// Proppant number N (dimensionless, Eq. 8.12) - the group that indexes the
    /// whole framework.
    ///
    /// N = 2 · K_pr · proppedVolumeInPay / (kr · A_rw_max^2 · h_pay)
    /// </summary>
    /// <param name="proppedVolumeInPay">Bulk volume of proppant entering the net pay [ft3]</param>
    /// <param name="proppantPackPermeability">Proppant (pack) permeability [md]</param>
    /// <param name="reservoirPermeability">Reservoir permeability [md]</param>
    /// <param name="drainageSide">Drainage-area representative side length (the A_rw_max irregular-shape proxy) [ft]</param>
    /// <param name="netPayHeight">Net pay height (the h_pay proxy used by the N group; the fracture-creation height is a separate, independent input to the fracture-design results) [ft]</param>
    /// <returns>Proppant number N (dimensionless)</returns>
    public static double ProppantNumber(
        double proppedVolumeInPay, double proppantPackPermeability,
        double reservoirPermeability, double drainageSide, double netPayHeight)
    {
        UnifiedFractureDesignBounds.ProppedVolumeInPay.Validate(proppedVolumeInPay, nameof(proppedVolumeInPay));

        PermeabilityBounds.Fracture.Validate(proppantPackPermeability, nameof(proppantPackPermeability));
        PermeabilityBounds.Positive.Validate(reservoirPermeability, nameof(reservoirPermeability));

        ReservoirLengthBounds.DistancePositive.Validate(drainageSide, nameof(drainageSide));
        FracBounds.Height.Validate(netPayHeight, nameof(netPayHeight));

        double drainageAreaSquared = drainageSide * drainageSide;
        // Permeabilities appear only as a ratio, so any shared unit works, and lengths in ft leave
        // N dimensionless. For example, a 60,000 md pack, a 1 md reservoir, 465.2 cu ft, a 1000 ft
        // side and a 50 ft pay give N ≈ 1.12.
        return (2.0 * proppantPackPermeability * proppedVolumeInPay)
            / (reservoirPermeability * (drainageAreaSquared * netPayHeight));
    }

    /// <summary>
    /// Maximum dimensionless productivity index JDmax for a proppant number N.
    /// Two-piece fit of the published UFD curve: Eq. 8.16 for N ≤ 0.1,
    /// Eq. 8.17 above it.
    ///
    /// Eq. 8.16: JDmax = 1 / (0.99 - 0.5 · ln N)            (N ≤ 0.1)
    /// Eq. 8.17: JDmax = 6/pi - exp((0.423 - 0.311 · N - 0.089 · N²) / (1 + 0.667 · N + 0.015 · N²))   (N > 0.1)
    /// </summary>
    /// <param name="proppantNumber">Proppant number N (dimensionless)</param>
    /// <returns>Maximum dimensionless productivity index JDmax (dimensionless)</returns>
    public static double MaximumDimensionlessProductivityIndex(double proppantNumber)
    {
        ValidateProppantNumber(proppantNumber);

        // N exactly 0.1 takes the logarithmic branch. The two pieces meet there, both giving about
        // 0.467.
        if (proppantNumber <= 0.1)
        {
            // On this branch ln N ≤ −2.30, so the denominator stays at or above 2.14 and never
            // reaches zero.
            return 1.0 / (JdLowBranchConstant - JdLowBranchLogFactor * Math.Log(proppantNumber));
        }

        double exponent = (JdHighBranchIntercept
            - JdHighBranchLinear * proppantNumber
            - JdHighBranchQuadratic * proppantNumber * proppantNumber)
            / (1.0 + JdHighBranchDenominatorLinear * proppantNumber
                + JdHighBranchDenominatorQuadratic * proppantNumber * proppantNumber);

        // For example, N = 1.12 gives an exponent of about −0.020 and JDmax ≈ 0.93.
        return MaximumDimensionlessProductivityIndexLimit - Math.Exp(exponent);
    }

    /// <summary>
    /// Optimum dimensionless conductivity C*_pr,opt for a given proppant
    /// number N (UFD Eq. 8.15).
    ///
    /// For N &lt; 0.1 the optimum is the constant 1.6, with no N dependence.
    /// For 0.1 ≤ N ≤ 10 the fit is Eq. 8.18; above N = 10 the optimum is
    /// taken as equal to N itself.
    ///
    /// Eq. 8.18: Cf_D,opt = 1.6 + exp((-0.583 + 1.48 · ln N) / (1 + 0.142 · ln N))   (0.1 ≤ N ≤ 10)
    /// </summary>
    /// <param name="proppantNumber">Proppant number N (dimensionless)</param>
    /// <returns>Optimum dimensionless conductivity C*_pr,opt (dimensionless)</returns>
    public static double OptimalDimensionlessConductivity(double proppantNumber)
    {
        ValidateProppantNumber(proppantNumber);

        // The fit's denominator 1 + 0.142·ln N would reach zero near N ≈ 8.8e-4; this constant
        // branch keeps it out of reach.
        if (proppantNumber < BranchProppantNumber)
        {
            return LowProppantNumberOptimalConductivity;
        }

        if (proppantNumber <= UpperBranchProppantNumber)
        {
            double lnN = Math.Log(proppantNumber);
            double exponent = (CfHighBranchIntercept + CfHighBranchLogFactor * lnN)
                / (1.0 + CfHighBranchDenominatorLogFactor * lnN);
            // The branches nearly join at both ends: N = 0.1 gives about 1.603 and N = 10 about
            // 10.0. In between, N = 1.12 gives about 2.26.
            return LowProppantNumberOptimalConductivity + Math.Exp(exponent);
        }

        return proppantNumber;
    }

    /// <summary>
    /// Dimensionless conductivity C*_pr (Eq. 8.14) at the supplied pack
    /// permeability and propped width.
    ///
    /// C*_pr = kpr · w_f / (kr · L_f)
    /// </summary>
    /// <param name="proppantPackPermeability">Proppant (pack) permeability [md]</param>
    /// <param name="fractureWidth">Propped fracture width [inches]</param>
    /// <param name="reservoirPermeability">Reservoir permeability [md]</param>
    /// <param name="fractureHalfLength">Fracture half-length [ft]</param>
    /// <returns>Dimensionless conductivity C* (dimensionless)</returns>
    public static double DimensionlessConductivity(
        double proppantPackPermeability, double fractureWidth,
        double reservoirPermeability, double fractureHalfLength)
    {
        PermeabilityBounds.Fracture.Validate(proppantPackPermeability, nameof(proppantPackPermeability));
        FracBounds.Width.Validate(fractureWidth, nameof(fractureWidth));
        PermeabilityBounds.Positive.Validate(reservoirPermeability, nameof(reservoirPermeability));
        FracBounds.HalfLength.Validate(fractureHalfLength, nameof(fractureHalfLength));

        // Inches are converted to feet so that width over half-length is dimensionless. For
        // example, 60,000 md, 0.25 in, 1 md and 500 ft give 2.5.
        double fractureWidthFt = fractureWidth / InchesPerFoot;
        return proppantPackPermeability * fractureWidthFt / (reservoirPermeability * fractureHalfLength);
    }

    /// <summary>
    /// The UFD optimum: the proppant number N, the optimum dimensionless
    /// conductivity C*_opt, the fracture half-length L_f and the equilibrium
    /// width w_pr at the supplied propped volume in the pay.
    ///
    /// At the optimum L_f = sqrt(kpr·V_in/(2·C*_opt·kr·h)) and
    /// w_pr = sqrt(C*_opt·kr·V_in/(2·kpr·h)) - a self-consistent pair satisfying
    /// C*_opt = kpr · w_pr / (kr · L_f).
    /// </summary>
    /// <param name="proppedVolumeInPay">Bulk volume of proppant entering the net pay [ft3]</param>
    /// <param name="proppantPackPermeability">Proppant (pack) permeability [md]</param>
    /// <param name="reservoirPermeability">Reservoir permeability [md]</param>
    /// <param name="drainageSide">Drainage-area representative side length (the A_rw_max irregular-shape proxy) [ft]</param>
    /// <param name="netPayHeight">Net pay height (the h_pay proxy used by the N group; the fracture-creation height is a separate, independent input to the fracture-design results) [ft]</param>
    /// <returns>UFD optimum fracture-design result</returns>
    public static UnifiedFractureDesignResult Optimum(
        double proppedVolumeInPay, double proppantPackPermeability,
        double reservoirPermeability, double drainageSide, double netPayHeight)
    {
        // ProppantNumber validates every input used below, so the square roots reuse
        // already-checked values.
        double proppantNumber = ProppantNumber(proppedVolumeInPay, proppantPackPermeability,
            reservoirPermeability, drainageSide, netPayHeight);

        double optimalConductivity = OptimalDimensionlessConductivity(proppantNumber);

        // Together with the width below, this gives L_f·w_pr = V/(2·h) and kpr·w_pr/(kr·L_f) =
        // C*_opt. For example, V = 465.2 cu ft, 60,000 md, 1 md, a 50 ft pay and C*_opt = 2.26
        // give L_f ≈ 351 ft and w_pr ≈ 0.159 in.
        double fractureHalfLengthOptimal = Math.Sqrt(
            proppantPackPermeability * proppedVolumeInPay
            / (2.0 * optimalConductivity * reservoirPermeability * netPayHeight));

        // Eq. 8.14 in consistent units: w_pr = sqrt(C*_opt · kr · proppedVolumeInPay / (2 · kpr · h)),
        // computed in ft then scaled to inches.
        double optimalWidthFt = Math.Sqrt(
            optimalConductivity * reservoirPermeability * proppedVolumeInPay
            / (2.0 * proppantPackPermeability * netPayHeight));

        // drainageSide enters only through N; netPayHeight is the h in both square roots.
        return new UnifiedFractureDesignResult(
            proppantNumber,
            optimalConductivity,
            fractureHalfLengthOptimal,
            optimalWidthFt * InchesPerFoot,
            MaximumDimensionlessProductivityIndex(proppantNumber));
    }

    /// <summary>
    /// Convenience overload that derives the proppedVolumeInPay term from the
    /// injected proppant mass rather than taking it as an input.
    /// </summary>
    /// <param name="proppantMass">Mass of proppant injected [lbm]</param>
    /// <param name="proppantSpecificGravity">Specific gravity of the proppant particles (dimensionless)</param>
    /// <param name="proppantPackPorosity">Porosity of the settled proppant pack (dimensionless)</param>
    /// <param name="netPayHeight">Net pay height the fracture intersects [ft]</param>
    /// <param name="fractureHeight">Total fracture height achieved [ft]</param>
    /// <param name="proppantPackPermeability">Proppant (pack) permeability [md]</param>
    /// <param name="reservoirPermeability">Reservoir permeability [md]</param>
    /// <param name="drainageSide">Drainage-area representative side length (the A_rw_max irregular-shape proxy) [ft]</param>
    /// <returns>UFD optimum fracture-design result</returns>
    public static UnifiedFractureDesignResult OptimumFromProppantMass(
        double proppantMass, double proppantSpecificGravity,
        double proppantPackPorosity,
        double netPayHeight, double fractureHeight,
        double proppantPackPermeability, double reservoirPermeability, double drainageSide)
    {
        double proppedVolumeInPay = ProppedVolumeInPay(proppantMass, proppantSpecificGravity,
            proppantPackPorosity, netPayHeight, fractureHeight);

        // fractureHeight only scales the propped volume, while netPayHeight serves both the volume
        // and the optimum.
        return Optimum(proppedVolumeInPay, proppantPackPermeability, reservoirPermeability,
            drainageSide, netPayHeight);
    }

    /// <summary>
    /// Proppant number N must be finite and strictly positive.
    /// </summary>
    private static void ValidateProppantNumber(double proppantNumber)
    {
        // IsFinite rejects NaN and infinities. Zero and negatives are rejected because both fits
        // take ln N.
        if (!double.IsFinite(proppantNumber) || proppantNumber <= 0.0)
        {
            throw new ArgumentOutOfRangeException(nameof(proppantNumber), proppantNumber,
                $"Frac proppant number must be a positive value. Got: {proppantNumber}");
        }
    }
}
