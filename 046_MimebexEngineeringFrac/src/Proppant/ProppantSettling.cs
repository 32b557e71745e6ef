using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.Frac.Proppant;

/// <summary>
/// Proppant settling and transport correlations.
///
/// All formulas use oilfield units (ft, lbm, lbf, sec, min).
/// </summary>
public static class ProppantSettling
{
    /// <summary>
    /// Gravitational constant (ft/sec²)
    /// </summary>
    public const double GravityFtPerSec2 = 32.174;

    /// <summary>
    /// Water density (lbm/gal)
    /// </summary>
    public const double WaterLbPerGal = 8.33;

    /// <summary>
    /// Lower bound of the power-law flow index.
    /// </summary>
    public static double FlowIndexMin => FracBounds.FlowIndex.Min;

    /// <summary>
    /// Upper bound of the power-law flow index.
    /// </summary>
    public static double FlowIndexMax => FracBounds.FlowIndex.Max;

    /// <summary>
    /// Hard physical ceiling for power-law settling velocity (ft/min).
    /// Values above this are rejected as non-physical (unbounded fall rate).
    /// </summary>
    public const double MaxPowerLawSettlingFtPerMin = 1_000_000.0;

    /// <summary>
    /// Coefficient for Faxen wall correction (linear term)
    /// </summary>
    private const double FaxenCylinderLinearCoeff = 2.104;

    /// <summary>
    /// Coefficient for Faxen wall correction (cubic term)
    /// </summary>
    private const double FaxenCylinderCubicCoeff = 2.089;

    /// <summary>
    /// Maximum packing fraction for random close packing
    /// </summary>
    public const double MaxPackingFraction = 0.64;

    /// <summary>
    /// Poundforce-second per square foot per centipoise.
    /// </summary>
    private const double LbfSecondPerSquareFootPerCentipoise = 2.0886e-05;

    /// <summary>
    /// Gallons per cubic foot, converting a density from lbm/gal to lbm/ft^3.
    /// </summary>
    private const double PoundsPerCubicFootPerPoundPerGal = 7.4805;

    /// <summary>
    /// Dimensional conversion factor in Newton's second law of motion.
    /// 32.174 (lbm·ft)/(lbf·s²)
    /// </summary>
    private const double GcLbmFootPerLbfSecondSquared = 32.174;

    /// <summary>
    /// Reynolds-number ceiling for Stokes' law (dimensionless), Re_p &lt; 0.1.
    /// </summary>
    public const double StokesRegimeReynoldsLimit = 0.1;

    /// <summary>
    /// Computes proppant settling velocity using Stokes' law for spherical particles.
    /// Valid for low Reynolds number flow (Re &lt; 0.1).
    /// </summary>
    /// <param name="dp">Proppant diameter (inches)</param>
    /// <param name="rhoP">Propping agent density (lb/gal)</param>
    /// <param name="rhoF">Fracturing fluid density (lb/gal)</param>
    /// <param name="mu">Fluid viscosity (centipoise)</param>
    /// <returns>Settling velocity (ft/min), never negative. A proppant not heavier than the fluid (rhoP &lt;= rhoF) is
    /// buoyant and does not settle, so the return is 0 there.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// dp, rhoP, rhoF, or mu outside the accepted engineering envelope, or the resulting particle Reynolds number is
    /// not below <see cref="StokesRegimeReynoldsLimit"/>.
    /// </exception>
    public static double StokesVelocity(double dp, double rhoP, double rhoF, double mu)
    {
        // All four inputs are checked before the buoyancy test, so an out-of-range value throws
        // even when the particle would float.
        ValidateParticleDiameter(dp);
        ValidateDensity(rhoP, nameof(rhoP));
        ValidateDensity(rhoF, nameof(rhoF));
        ValidateViscosity(mu);

        // Equal densities count as buoyant. Returning here also skips the Reynolds check, which
        // would have been given a zero velocity.
        if (rhoP <= rhoF)
        {
            return 0.0; // Buoyant particle does not settle
        }

        // The velocity has to exist before the regime can be checked, because the Reynolds number
        // is built from it. For example, dp = 0.02 in, rhoP = 22.07 lb/gal, rhoF = 8.33 lb/gal and
        // mu = 100 cp give about 0.46 ft/min, with Re_p near 0.012.
        var vs = StokesVelocityUnchecked(dp, rhoP, rhoF, mu);
        EnsureStokesRegime(dp, vs, rhoF, mu);
        return vs;
    }

    /// <summary>
    /// Computes proppant settling velocity using field-unit specific gravities.
    /// </summary>
    /// <param name="dp">Proppant diameter (inches)</param>
    /// <param name="SG_p">Propping agent specific gravity (dimensionless)</param>
    /// <param name="SG_f">Fracturing fluid specific gravity (dimensionless)</param>
    /// <param name="mu">Fluid viscosity (centipoise)</param>
    /// <returns>Settling velocity (ft/min), never negative. A proppant at specific gravity SG_p &lt;= the fluid's
    /// SG_f is buoyant and does not settle, so the return is 0 there.</returns>
    public static double StokesVelocityField(double dp, double SG_p, double SG_f, double mu)
    {
        // The gravities are checked against their own bounds here. The densities built from them
        // are checked again, only for sign, inside StokesVelocity.
        ValidateParticleDiameter(dp);
        ValidateSpecificGravity(SG_p, nameof(SG_p));
        ValidateSpecificGravity(SG_f, nameof(SG_f));
        ValidateViscosity(mu);

        if (SG_p <= SG_f)
        {
            return 0.0; // Buoyant particle does not settle
        }

        // Gravities become lb/gal through the water density; for example, SG 2.65 becomes 2.65 *
        // 8.33 = 22.07 lb/gal.
        return StokesVelocity(dp, SG_p * WaterLbPerGal, SG_f * WaterLbPerGal, mu);
    }

    // Stokes' law body once the inputs are known to be within their bounds.
    private static double StokesVelocityUnchecked(double dp, double rhoP, double rhoF, double mu)
    {
        // Convert to consistent units
        var dpFt = dp / 12.0; // Diameter (ft)
        // Each lb/gal density is multiplied by 7.4805 gal/ft^3; for example, 8.33 lb/gal becomes
        // about 62.31 lbm/ft^3.
        var rhoPLbf = rhoP * PoundsPerCubicFootPerPoundPerGal; // Density (lbm/ft^3)
        var rhoFLbf = rhoF * PoundsPerCubicFootPerPoundPerGal; // Density (lbm/ft^3)
        var muLbf = mu * LbfSecondPerSquareFootPerCentipoise; // Viscosity (lbf·sec/ft²)

        // Stokes' law: vs = [d²(ρ_p - ρ_f)g] / (18 μ gc)
        // Result in ft/sec, convert to ft/min
        return (dpFt * dpFt * (rhoPLbf - rhoFLbf) * GravityFtPerSec2) / (18.0 * muLbf * GcLbmFootPerLbfSecondSquared) * 60.0;
    }

    // Stokes' law holds only for Re_p < StokesRegimeReynoldsLimit; past it the call refuses rather than
    // returning a velocity the form does not carry.
    private static void EnsureStokesRegime(double dp, double vs, double rhoF, double mu)
    {
        var reynoldsNumber = ParticleReynoldsNumber(dp, vs, rhoF, mu);
        // The test is strict, so Re_p exactly at the limit is rejected. A NaN Reynolds number also
        // fails the test and throws.
        if (!IsStokesRegime(reynoldsNumber))
        {
            // The exception names dp even when the fluid density or viscosity drove Re_p over the
            // limit.
            throw new ArgumentOutOfRangeException(nameof(dp), dp, $"Stokes law applies only for Re_p < {StokesRegimeReynoldsLimit}; " +
                $"computed Re_p is {reynoldsNumber:G4}. A larger particle, a faster fall or a thinner fluid puts the particle out " +
                "of the Stokes regime; use the hindered-settling or power-law correlation instead.");
        }
    }

    /// <summary>
    /// Computes hindered settling velocity for proppant slurries.
    /// Calculated using the Richardson-Zaki equation.
    /// </summary>
    /// <param name="vs">Unhindered settling velocity (ft/min)</param>
    /// <param name="phi">Volumetric proppant concentration as a fraction of total slurry volume (0-1)</param>
    /// <returns>Hindered settling velocity (ft/min)</returns>
    public static double HinderedSettlingVelocity(double vs, double phi)
    {
        // Only the sign of vs is checked. A zero velocity passes and returns 0.
        if (vs < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(vs), vs, "Settling velocity must be non-negative");
        }
        ValidateVolumeFraction(phi);

        // At or above the packing fraction the slurry is treated as packed and nothing settles.
        // This also keeps 1 - phi positive for Pow.
        if (phi >= MaxPackingFraction)
        {
            return 0.0;
        }

        // For example, phi = 0.2 gives 0.8^4.65, about 0.354 times the unhindered velocity.
        return vs * Math.Pow(1.0 - phi, 4.65);
    }

    /// <summary>
    /// Computes hindered settling velocity with a custom exponent.
    /// </summary>
    /// <param name="vs">Unhindered settling velocity (ft/min)</param>
    /// <param name="phi">Volumetric proppant concentration as a fraction of total slurry volume (0-1)</param>
    /// <param name="n">Exponent (typically 4.65 for spheres, can be adjusted for particle shape)</param>
    /// <returns>Hindered settling velocity (ft/min)</returns>
    public static double HinderedSettlingVelocityCustom(double vs, double phi, double n)
    {
        if (vs < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(vs), vs, "Settling velocity must be non-negative");
        }
        ValidateVolumeFraction(phi);
        // A zero exponent would return vs unchanged whatever the concentration, and a negative one
        // would raise it. Using n = 4.65 reproduces HinderedSettlingVelocity.
        if (n <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(n), n, "Exponent must be positive");
        }

        if (phi >= MaxPackingFraction)
        {
            return 0.0;
        }

        return vs * Math.Pow(1.0 - phi, n);
    }

    /// <summary>
    /// Computes the Faxén wall correction factor for particles settling between fracture walls.
    /// Accounts for reduced settling velocity when the particle is large relative to the fracture width.
    /// </summary>
    /// <param name="dp">Particle diameter (inches)</param>
    /// <param name="w">Fracture width (inches)</param>
    /// <returns>Correction factor (dimensionless). Approaches 1 for a particle small against the width; 0 when the
    /// particle is at least as wide as the fracture.</returns>
    public static double WallCorrectionFactor(double dp, double w)
    {
        ValidateParticleDiameter(dp);
        ValidateFractureWidth(w);
        // Returning before the ratio means the polynomial below only ever sees dp/w strictly
        // between 0 and 1.
        if (dp >= w)
        {
            return 0.0; // Particle too large, no valid Faxen correction
        }

        // For example, dp/w = 0.1 gives 1 - 0.2104 + 0.0021, about 0.792, and dp/w = 0.5 gives
        // about 0.209.
        var ratio = dp / w;

        // Faxén correction: fw = 1 - 2.104(dp/w) + 2.089(dp/w)³
        return 1.0 - FaxenCylinderLinearCoeff * ratio + FaxenCylinderCubicCoeff * Math.Pow(ratio, 3);
    }

    /// <summary>
    /// Computes settling velocity with wall effect correction.
    /// </summary>
    /// <param name="dp">Particle diameter (inches)</param>
    /// <param name="rhoP">Propping agent density (lb/gal)</param>
    /// <param name="rhoF">Fracturing fluid density (lb/gal)</param>
    /// <param name="mu">Fluid viscosity (centipoise)</param>
    /// <param name="w">Fracture width (inches)</param>
    /// <returns>Corrected settling velocity (ft/min)</returns>
    public static double SettlingVelocityWithWallEffect(double dp, double rhoP, double rhoF, double mu, double w)
    {
        // The Stokes call throws outside its regime before any wall correction is applied. A
        // factor of 0 (dp >= w) makes the result 0.
        var vsUniversal = StokesVelocity(dp, rhoP, rhoF, mu);
        var fw = WallCorrectionFactor(dp, w);
        return vsUniversal * fw;
    }

    /// <summary>
    /// Power-law settling velocity:
    /// vs = 3^((n-1)/2) · ((3n+1)/(4n))^n · [d^(n+1) (rho_p - rho_f) g / (18 K g)]^(1/n), converted to ft/min.
    /// The particle settles only when rho_p &gt; rho_f.
    /// </summary>
    /// <param name="dp">Particle diameter (inches)</param>
    /// <param name="rhoP">Propping agent density (lb/gal)</param>
    /// <param name="rhoF">Fracturing fluid density (lb/gal)</param>
    /// <param name="K">Fluid consistency index</param>
    /// <param name="n">Fluid flow index (dimensionless)</param>
    /// <returns>Settling velocity (ft/min); 0 for a buoyant particle.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// dp, rhoP, rhoF, K, or n outside the accepted engineering envelope (n within
    /// <see cref="FlowIndexMin"/>/<see cref="FlowIndexMax"/>), or the computed velocity is not finite or exceeds
    /// <see cref="MaxPowerLawSettlingFtPerMin"/>.
    /// </exception>
    public static double PowerLawSettlingVelocity(double dp, double rhoP, double rhoF, double K, double n)
    {
        ValidateParticleDiameter(dp);
        ValidateDensity(rhoP, nameof(rhoP));
        ValidateDensity(rhoF, nameof(rhoF));
        ValidateConsistencyIndex(K);
        ValidateFlowIndex(n);

        // As in the Stokes path, buoyancy is tested only after every input has passed validation.
        if (rhoP <= rhoF)
        {
            return 0.0; // Buoyant particle does not settle
        }

        // Convert dp from inches to feet
        var dpFt = dp / 12.0;

        // Convert densities to lbm/ft^3
        var rhoPLbf = rhoP * PoundsPerCubicFootPerPoundPerGal;
        var rhoFLbf = rhoF * PoundsPerCubicFootPerPoundPerGal;

        // Correction factor: 3^((n-1)/2) · ((3n+1)/(4n))^n
        var correction = Math.Pow(3.0, (n - 1.0) / 2.0) * Math.Pow((3.0 * n + 1.0) / (4.0 * n), n);

        // vs = correction · [d^(n+1) (ρp - ρf) g / (18 K g)]^(1/n), converted ft/sec→ft/min.
        var numerator = Math.Pow(dpFt, n + 1.0) * (rhoPLbf - rhoFLbf) * GravityFtPerSec2;
        // Gravity appears in both the numerator and the denominator with the same constant, so it
        // cancels. At n = 1 the correction is 1 and the form reduces to the Stokes shape with K in
        // the viscosity's place. At n = 0.5 the correction is about 0.76 * 1.118, roughly 0.85.
        var denominator = 18.0 * K * GravityFtPerSec2;
        // The 1/n power magnifies the ratio strongly as n falls. This is how Pow can overflow to
        // infinity inside the validated flow-index range.
        var vs = correction * Math.Pow(numerator / denominator, 1.0 / n) * 60.0;

        // IsFinite has to come first: a NaN velocity compares false against the ceiling and would
        // otherwise be returned.
        if (!double.IsFinite(vs) || vs > MaxPowerLawSettlingFtPerMin)
        {
            throw new ArgumentOutOfRangeException(nameof(dp), dp, $"Power-law settling velocity vs = {vs:G4} ft/min is not a physical settling velocity " +
                $"(ceiling {MaxPowerLawSettlingFtPerMin:G4} ft/min). The particle diameter drives the velocity, " +
                "so a larger particle or a lighter fluid puts it past the ceiling.");
        }

        return vs;
    }

    /// <summary>
    /// Computes particle Reynolds number.
    /// </summary>
    /// <param name="dp">Particle diameter (inches)</param>
    /// <param name="vs">Settling velocity (ft/min)</param>
    /// <param name="rhoF">Fluid density (lb/gal)</param>
    /// <param name="mu">Fluid viscosity (centipoise)</param>
    /// <returns>Reynolds number (dimensionless)</returns>
    public static double ParticleReynoldsNumber(double dp, double vs, double rhoF, double mu)
    {
        ValidateParticleDiameter(dp);
        // A zero velocity is allowed and gives Re_p = 0.
        if (vs < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(vs), vs, "Settling velocity must be non-negative");
        }
        ValidateDensity(rhoF, nameof(rhoF));
        ValidateViscosity(mu);

        // Convert to consistent units
        var dpFt = dp / 12.0;
        var vsFtSec = vs / 60.0;
        var rhoFLbfGal = rhoF * PoundsPerCubicFootPerPoundPerGal;
        var muLbfSec = mu * 0.000672;

        // Re = ρ_f·vs·dp / μ
        // Result in dimensionless form
        return rhoFLbfGal * vsFtSec * dpFt / muLbfSec;
    }

    /// <summary>
    /// Determines if the flow regime is in the Stokes law range (low Reynolds number).
    /// </summary>
    /// <param name="Rep">Particle Reynolds number</param>
    /// <returns>True if the flow is in the Stokes regime (Re_p &lt; <see cref="StokesRegimeReynoldsLimit"/>); False otherwise.</returns>
    public static bool IsStokesRegime(double Rep)
    {
        // NaN compares false, so an undefined Reynolds number counts as outside the Stokes regime.
        return Rep < StokesRegimeReynoldsLimit;
    }

    /// <summary>
    /// Computes the proppant transport ratio (how far proppant travels horizontally vs settling).
    /// </summary>
    /// <param name="vHorizontal">Horizontal transport velocity (ft/min)</param>
    /// <param name="vSettling">Settling velocity (ft/min)</param>
    /// <returns>Transport ratio (dimensionless) - value > 1 means horizontal transport dominates</returns>
    public static double TransportRatio(double vHorizontal, double vSettling)
    {
        if (vHorizontal < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(vHorizontal), vHorizontal, "Horizontal velocity must be non-negative");
        }
        // A settling velocity of zero or less returns infinity before the division, so a zero
        // horizontal velocity never produces 0/0.
        if (vSettling <= 0)
        {
            return double.PositiveInfinity; // Particle doesn't settle
        }

        return vHorizontal / vSettling;
    }

    /// <summary>
    /// Computes the vertical distance a particle settles during a given transport time.
    /// </summary>
    /// <param name="vSettling">Settling velocity (ft/min)</param>
    /// <param name="transportTime">Time of transport (min)</param>
    /// <returns>Vertical distance traveled (ft)</returns>
    public static double SettlingDistance(double vSettling, double transportTime)
    {
        // Zero velocity or zero time is accepted and gives a distance of 0.
        if (vSettling < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(vSettling), vSettling, "Settling velocity must be non-negative");
        }
        if (transportTime < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(transportTime), transportTime, "Transport time must be non-negative");
        }

        return vSettling * transportTime;
    }

    private static void ValidateParticleDiameter(double dp)
    {
        FracBounds.ProppantDiameter.Validate(dp, nameof(dp));
    }

    /// <summary>
    /// Densities are checked only for sign, with no upper limit, unlike the specific gravities.
    /// </summary>
    private static void ValidateDensity(double rho, string paramName)
    {
        if (rho <= 0)
        {
            throw new ArgumentOutOfRangeException(paramName, rho, "Density must be positive");
        }
    }

    /// <summary>
    /// The bounds are chosen by the parameter-name string. Only the exact name "SG_p" gets the
    /// proppant bounds, and every other name gets the fluid bounds. Renaming StokesVelocityField's
    /// SG_p parameter would therefore change which bounds apply.
    /// </summary>
    private static void ValidateSpecificGravity(double SG, string paramName)
    {
        // SG_p is checked against the proppant gravity bounds, SG_f against the fracturing-fluid bounds.
        if (paramName == "SG_p")
        {
            GravityBounds.Proppant.Validate(SG, paramName);
        }
        else
        {
            GravityBounds.FracFluid.Validate(SG, paramName);
        }
    }

    private static void ValidateViscosity(double mu)
    {
        FracBounds.FluidViscosity.Validate(mu, nameof(mu));
    }

    private static void ValidateVolumeFraction(double phi)
    {
        FracBounds.Packing.Validate(phi, nameof(phi));
    }

    private static void ValidateFractureWidth(double w)
    {
        FracBounds.Width.Validate(w, nameof(w));
    }

    private static void ValidateConsistencyIndex(double K)
    {
        FracBounds.ConsistencyIndex.Validate(K, nameof(K));
    }

    private static void ValidateFlowIndex(double n)
    {
        FracBounds.FlowIndex.Validate(n, nameof(n));
    }
}
