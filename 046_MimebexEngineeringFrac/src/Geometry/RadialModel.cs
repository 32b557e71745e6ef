using System.Globalization;

using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Frac.Leakoff;

namespace Mimebex.Engineering.Frac.Geometry;

/// <summary>
/// Geertsma-de Klerk model for radial/circular fractures.
/// 
/// Assumptions:
/// - Circular crack geometry with variable height
/// - Radial flow from wellbore
/// - Elliptical width profile
/// 
/// Applications: -
/// - Unconventional reservoirs
/// - Near-wellbore complexity
/// - Natural fracture networks
/// - Stress shadow effects
/// 
/// References:
/// - Geertsma, J., & de Klerk, F. (1969). "A Rapid Method of Predicting Width and Extent of Hydraulically Induced Fractures"
/// - Valkó, P. (2009). "Assessing Fracture Geometry" - CRACKGEN documentation
/// - ePerf Manual - Advanced Resources International
/// </summary>
public static class RadialModel
{
    // Petroleum field engineering units: rate in bbl/min, viscosity in cP,
    // length in ft, modulus in psi, time in min. Fracture width is returned in
    // inches, following the unit convention used throughout the frac models.
    //
    // The closed-form solutions are evaluated in a consistent unit set in which
    // the injection rate is cu ft/s, the viscosity lb·s/ft², the modulus
    // lbf/ft², the time s and the length ft; ToGeertsmaConsistentUnits converts
    // the field-unit inputs onto that basis.
    private const double CubicFeetPerBarrel = 5.6146;
    private const double LbfSecondPerSquareFootPerCentipoise = 2.0886e-5;
    private const double PoundsForcePerSquareFootPerPsi = 144.0;

    /// <summary>
    /// Geertsma's radial-crack width coefficient, w = 2 (μ Q R / G)^(1/4).
    /// </summary>
    private const double GeertsmaRadialWidthPrefactor = 2.0;

    /// <summary>Dimensionless leakoff number K_u ≥ 1.0: higher leakoff takes over.</summary>
    public const double LeakoffDominatedKu = 1.0;

    /// <summary>
    /// Converts petroleum field units to the mutually consistent set required
    /// by the closed-form solutions. Q is in bbl/min, viscosity in cP, the
    /// modulus in psi and the time in min on input.
    /// </summary>
    private static void ToGeertsmaConsistentUnits(
        double injectionRateBblPerMin, double viscosityCp, double modulusPsi, double timeMin,
        out double injectionRateCuFtPerSec, out double viscosityLbfSecPerSqFt,
        out double modulusLbfPerSqFt, out double timeSec)
    {
        // Same conversion as the PKN model: 20 bbl/min becomes 1.8715 cu ft/s, 100 cP becomes
        // 2.0886e-3 lbf·s/ft², 1e6 psi becomes 1.44e8 lbf/ft² and 30 min becomes 1800 s.
        injectionRateCuFtPerSec = injectionRateBblPerMin * CubicFeetPerBarrel / 60.0;
        viscosityLbfSecPerSqFt = viscosityCp * LbfSecondPerSquareFootPerCentipoise;
        modulusLbfPerSqFt = modulusPsi * PoundsForcePerSquareFootPerPsi;
        timeSec = timeMin * 60.0;
    }

    /// <summary>
    /// Calculate radial fracture width using Geertsma & de Klerk formula
    /// </summary>
    /// <param name="Q">Injection rate [bbl/min]</param>
    /// <param name="mu">Slurry viscosity [cP]</param>
    /// <param name="R">Fracture encompassing radius (distance between wellbore and crack perimeter) [ft]</param>
    /// <param name="G">Shear modulus [psi]</param>
    /// <returns>Fracture width [inches]</returns>
    public static double FractureWidth(double Q, double mu, double R, double G)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureRadius(R);
        ValidateShearModulus(G);

        // The width has no time dependence, so the time slot gets 1.0 and is discarded.
        ToGeertsmaConsistentUnits(Q, mu, G, 1.0,
            out double Qi, out double muE, out double Gi, out _);

        // Result in feet. For example, 20 bbl/min, 100 cP, R = 100 ft and G = 1e6 psi give about
        // 0.01444 ft, or 0.173 in.
        double w = 2.0 * Math.Pow((muE * Qi * R) / Gi, 0.25);

        // Convert from expression in feet to inches.
        return 12.0 * w;
    }

    /// <summary>
    /// Calculate max. fracture width using Perkins & Kern formula for a radial fracture.
    /// </summary>
    /// <param name="Q">Injection rate [bbl/min]</param>
    /// <param name="mu">Slurry viscosity [cP]</param>
    /// <param name="R">Fracture encompassing radius (distance between wellbore and crack perimeter) [ft]</param>
    /// <param name="E">Young's modulus [psi]</param>
    /// <returns>Maximum fracture width</returns>
    public static double FractureWidthPK(double Q, double mu, double R, double E)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureRadius(R);
        ValidateYoungsModulus(E);

        double P = Q * mu * R / E;
        return 0.22 * Math.Pow(P, 0.25);
    }

    /// <summary>
    /// Calculate fracture width at a radial distance for a radial fracture
    /// </summary>
    /// <param name="ww">Fracture width [ length ]</param>
    /// <param name="r">Any radial distance [ length ]</param>
    /// <param name="R">Encompassing (outer) radius of the radial fracture [ length ]</param>
    /// <returns>Fracture width at the radial distance [ length ]</returns>
    public static double WidthAtRadius(double ww, double r, double R)
    {
        ValidateFractureWidth(ww);
        ValidateFractureRadius(R);

        if (r < 0)
            throw new ArgumentOutOfRangeException(nameof(r), r, "Radial distance must be non-negative");

        // Beyond the tip the width is zero rather than an error. At r = R the formula below also
        // gives zero, so the two agree at the edge.
        if (r > R)
            return 0;

        double ratio = r / R;
        // The result takes ww's unit; r and R need only share one. At r = 0.75R the width is half
        // of ww.
        return ww * Math.Sqrt(1 - ratio);
    }

    /// <summary>
    /// Calculate radius without fluid loss
    /// </summary>
    /// <param name="Q">Injection rate [bbl/min]</param>
    /// <param name="mu">Apparent slurry viscosity [cP]</param>
    /// <param name="G">Shear modulus of the rock [psi]</param>
    /// <param name="t">Injection time [min]</param>
    /// <returns>Fracture radius [ft]</returns>
    public static double FractureRadiusNoLoss(double Q, double mu, double G, double t)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateShearModulus(G);
        ValidatePumpingTime(t);

        ToGeertsmaConsistentUnits(Q, mu, G, t,
            out double Qi, out double muE, out double Gi, out double tSec);

        // Propagating-crack solution evaluated in the consistent unit set.
        double w = 2.0 * Math.Pow((muE * Qi) / Gi, 0.25);

        // The w above leaves out the R^(1/4) factor, so it carries ft^(3/4). Q·t/w then carries
        // ft^(9/4), and the 4/9 power returns feet. The radius grows with t^(4/9), so doubling the
        // time enlarges it by about 36 percent.
        return Math.Pow((15.0 * Qi * tSec) / (8.0 * Math.PI * w), (4.0 / 9.0));
    }

    /// <summary>
    /// Calculate radial fracture radius using Geertsma & de Klerk solution accounting for fluid loss.
    /// 
    /// The equation is only valid for K_u greater than 1.
    /// </summary>
    /// <param name="Q">Injection rate [bbl/min]</param>
    /// <param name="mu">Apparent slurry viscosity [cP]</param>
    /// <param name="G">Shear modulus [psi]</param>
    /// <param name="C">Leakoff rate coefficient [ft/min^(1/2)]</param>
    /// <param name="t">Injection time [min]</param>
    /// <returns>Fracture radius [ft]</returns>
    public static double FractureRadiusWithLeakoff(double Q, double mu, double G, double C, double t)
    {
        // The limit below stays in minutes: Q in cu ft/min, C in ft/√min and t in min give R in
        // feet.
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateShearModulus(G);
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);

        // Carter's closed-form high-leakoff limit, derived on the Q²t/C² basis.
        double R = Math.Pow(Q * CubicFeetPerBarrel * (Q * CubicFeetPerBarrel) * t / (C * C), 0.25) / Math.PI;

        // The limit applies only while the dimensionless leakoff number is at
        // or above unity.
        double width = FractureWidth(Q, mu, R, G);

        // K_u is checked against the width at the limit's own radius. A value exactly at the
        // threshold passes; anything lower throws ArgumentException on C.
        double ku = DimensionlessKu(C, t, width);
        if (ku < LeakoffDominatedKu)
        {
            throw new ArgumentException(
                "The high-leakoff limit applies only for K_u >= "
                + LeakoffDominatedKu.ToString("G4", CultureInfo.InvariantCulture)
                + "; computed K_u is " + ku.ToString("G4", CultureInfo.InvariantCulture)
                + " at C = " + C.ToString("G4", CultureInfo.InvariantCulture)
                + " ft/√min, t = " + t.ToString("G4", CultureInfo.InvariantCulture)
                + " min and the limit's own radius of " + R.ToString("F0", CultureInfo.InvariantCulture)
                + " ft. Use RadialModel." + nameof(FractureRadiusCarter)
                + " for the answer over the whole range, or RadialModel." + nameof(FractureRadiusNoLoss)
                + " when leakoff is negligible.",
                nameof(C));
        }
        return R;
    }

    /// <summary>
    /// Radial (Geertsma-de Klerk) Carter solution. The radius solves the
    /// radial form of Carter's area balance between the injected volume, the
    /// fracture volume and the fluid lost through the faces including spurt loss,
    /// starting from the no-loss radius.
    ///
    /// Reads C as ft/min^(1/2).
    /// </summary>
    public static double FractureRadiusCarter(double Q, double mu, double G, double C, double t, double S_p = 0.0)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateShearModulus(G);
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);
        FracBounds.SpurtLoss.Validate(S_p, nameof(S_p));

        ToGeertsmaConsistentUnits(Q, mu, G, t,
            out double Qi, out double muE, out double Gi, out double tSec);

        // Seconds basis, to match tSec. For example, 0.003 ft/√min becomes about 3.873e-4 ft/√s.
        double cPerRootSec = C / Math.Sqrt(60);

        // The radial crack's starting size.
        double rStart = FractureRadiusNoLoss(Q, mu, G, t);

        // The iteration runs on the squared radius, so the seed is squared and the result is
        // square-rooted on return.
        double radiusSquaredFixedPoint = CarterAreaBalance.SolveFixedPoint(
            radiusSquared => {
                double r = Math.Sqrt(radiusSquared);
                // Width in feet at the trial radius. A trial radius outside the half-length bounds
                // throws from FractureWidth.
                double wFt = FractureWidth(Q, mu, r, G) / 12.0;

                // With S_p = 0 this is 4·w; spurt loss adds 15·S_p.
                double wave = 4.0 * wFt + 15.0 * S_p;
                double x = 15.0 * cPerRootSec * Math.Sqrt(Math.PI * tSec) / wave;

                // Returns the squared radius implied by the balance, in ft², from the rate in cu
                // ft/s and C per √s.
                return Qi * wave * CarterAreaBalance.Bracket(x)
                    / (30.0 * Math.PI * Math.PI * cPerRootSec * cPerRootSec);
            },
            rStart * rStart, "the radial fracture radius");

        return Math.Sqrt(radiusSquaredFixedPoint);
    }

    /// <summary>
    /// Elasticity-based net pressure for radial fracture using average width
    /// </summary>
    /// <param name="ww">Central fracture width</param>
    /// <param name="R">Fracture radius</param>
    /// <param name="G">Shear modulus</param>
    /// <param name="nu">Poisson's ratio</param>
    /// <returns>Net pressure</returns>
    public static double NetPressure(double ww, double R, double G, double nu)
    {
        ValidateFractureWidth(ww);
        ValidateFractureRadius(R);
        ValidateShearModulus(G);
        ValidatePoissonsRatio(nu);

        double wFt = ww / 12.0;
        // This E is the plane strain modulus 2G/(1 − nu), which equals E/(1 − nu²). NetPressure
        // and AverageNetPressure therefore agree when G = E/(2(1 + nu)).
        double E = 2 * G / (1 - nu);

        // For example, 0.24 in, R = 100 ft and E' = 4.267e6 psi give about 335 psi.
        return (Math.PI / 8) * (E * wFt) / R;
    }

    /// <summary>
    /// Calculate average net pressure from Young's modulus
    /// </summary>
    public static double AverageNetPressure(double ww, double R, double E, double nu)
    {
        ValidateFractureWidth(ww);
        ValidateFractureRadius(R);
        ValidateYoungsModulus(E);
        ValidatePoissonsRatio(nu);

        double wFt = ww / 12.0;
        double EPrime = E / (1 - nu * nu);
        return (Math.PI / 8) * (EPrime * wFt) / R;
    }

    /// <summary>
    /// Calculate fracture volume for radial crack
    /// </summary>
    public static double FractureVolume(double ww, double R)
    {
        ValidateFractureWidth(ww);
        ValidateFractureRadius(R);

        double wFt = ww / 12.0;
        // (8/15)·ww is the average width, so this is AverageWidth times FractureArea. For example,
        // 0.24 in and R = 100 ft give about 335 cu ft, or 59.7 bbl.
        double volumeCuFt = (8.0 / 15.0) * Math.PI * wFt * R * R;
        return volumeCuFt / CubicFeetPerBarrel;
    }

    /// <summary>
    /// Calculate fracture area
    /// </summary>
    public static double FractureArea(double R)
    {
        ValidateFractureRadius(R);
        return Math.PI * R * R;
    }

    /// <summary>
    /// Calculate average width from maximum width (elliptical shape)
    /// </summary>
    /// <param name="wMax">Maximum width [ length ]</param>
    /// <returns>Average width [ length ]</returns>
    public static double AverageWidth(double wMax)
    {
        ValidateFractureWidth(wMax);
        return wMax * 8.0 / 15.0;
    }

    /// <summary>
    /// Calculate wellbore correction factor for radial fracture
    /// </summary>
    /// <param name="rw">Wellbore radius</param>
    /// <param name="R">Fracture radius</param>
    /// <returns>Correction factor</returns>
    public static double WellboreCorrectionFactor(double rw, double R)
    {
        // Checked here because the wellbore radius is not a fracture half-length.
        if (rw <= 0)
            throw new ArgumentOutOfRangeException(nameof(rw), rw, "Wellbore radius must be positive");

        ValidateFractureRadius(R);

        // Since 0 < rw < R, the factor always lies strictly between 0 and 1.
        if (rw >= R)
            throw new ArgumentException("Wellbore radius must be less than fracture radius");

        double ratio = rw / R;
        // For example, rw = 0.35 ft and R = 100 ft give about 0.99999.
        return 1 - ratio * ratio;
    }

    /// <summary>
    /// Calculate dimensionless leakoff coefficient (Ku)
    /// </summary>
    /// <param name="C">Leakoff coefficient [ft/min^1/2]</param>
    /// <param name="t">Injection time [min]</param>
    /// <param name="wwe">Equivalent fracture width [inches]</param>
    /// <returns>Dimensionless number (Ku)</returns>
    public static double DimensionlessKu(double C, double t, double wwe)
    {
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);
        ValidateFractureWidth(wwe);

        double wFt = wwe / 12.0;
        // For example, C = 0.003 ft/√min, t = 30 min and 0.173 in give about 1.14.
        return (C * Math.Sqrt(t)) / wFt;
    }

    /// <summary>
    /// Calculate dimensionless Carter leakoff number (KR)
    /// </summary>
    /// <param name="R">Fracture radius</param>
    /// <param name="C">Leakoff coefficient</param>
    /// <param name="Q">Injection rate</param>
    /// <param name="t">Time</param>
    /// <returns>Dimensionless number (KR)</returns>
    public static double DimensionlessKR(double R, double C, double Q, double t)
    {
        ValidateFractureRadius(R);
        ValidateLeakoffCoefficient(C);
        ValidateInjectionRate(Q);
        ValidatePumpingTime(t);

        // Only the barrel-to-cubic-foot factor is applied, so Q is read as bbl/min, t in min, C in
        // ft/√min and R in ft; the units then cancel.
        return (R * R * C) / (Q * CubicFeetPerBarrel * Math.Sqrt(t));
    }

    /// <summary>
    /// Validates Young's modulus value.
    ///
    /// Stored internally as psi.
    ///
    /// Delegates to the typed modulus bounds rule.
    /// </summary>
    private static void ValidateYoungsModulus(double E)
    {
        FracBounds.YoungsModulus.Validate(E, nameof(E));
    }

    /// <summary>
    /// Validates shear modulus value.
    ///
    /// Stored internally as psi.
    ///
    /// Delegates to the typed modulus bounds rule.
    /// </summary>
    private static void ValidateShearModulus(double G)
    {
        FracBounds.ShearModulus.Validate(G, nameof(G));
    }

    /// <summary>
    /// Validates Poisson ratio value.
    ///
    /// Stored internally as dimensionless.
    ///
    /// Delegates to the typed Poisson-ratio bounds rule.
    /// </summary>
    private static void ValidatePoissonsRatio(double nu)
    {
        FracBounds.PoissonsRatio.Validate(nu, nameof(nu));
    }

    /// <summary>
    /// Validates injection rate value.
    ///
    /// Stored internally as barrels per minute.
    ///
    /// Delegates to the typed injection-rate bounds rule.
    /// </summary>
    private static void ValidateInjectionRate(double Q)
    {
        FracBounds.InjectionRate.Validate(Q, nameof(Q));
    }

    /// <summary>
    /// Validates viscosity value.
    ///
    /// Stored internally as centipoise.
    ///
    /// Delegates to the typed viscosity bounds rule.
    /// </summary>
    private static void ValidateViscosity(double mu)
    {
        FracBounds.FluidViscosity.Validate(mu, nameof(mu));
    }

    /// <summary>
    /// Validates fracture radius value.
    ///
    /// The model stores this distance internally as feet.
    ///
    /// Delegates to the typed half-length bounds rule because this
    /// implementation uses fracture radius as its half-length/radius quantity.
    /// </summary>
    private static void ValidateFractureRadius(double R)
    {
        // The radius shares the half-length bounds.
        FracBounds.HalfLength.Validate(R, nameof(R));
    }

    /// <summary>
    /// Validates fracture width value.
    ///
    /// Stored internally as inches.
    ///
    /// Delegates to the typed width bounds rule.
    /// </summary>
    private static void ValidateFractureWidth(double w)
    {
        FracBounds.Width.Validate(w, nameof(w));
    }

    /// <summary>
    /// Validates leakoff coefficient value.
    ///
    /// Stored internally as ft/min^0.5.
    ///
    /// Delegates to the typed coefficient bounds rule.
    /// </summary>
    private static void ValidateLeakoffCoefficient(double C)
    {
        FracBounds.LeakoffCoefficient.Validate(C, nameof(C));
    }

    /// <summary>
    /// Validates pumping time value.
    ///
    /// Stored internally as minutes.
    ///
    /// Delegates to the typed time bounds rule.
    /// </summary>
    private static void ValidatePumpingTime(double t)
    {
        TimeBounds.PumpingMinutes.Validate(t, nameof(t));
    }
}
