using System.Globalization;

using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Frac.Leakoff;

namespace Mimebex.Engineering.Frac.Geometry;

/// <summary>
/// Perkins-Kern-Nordgren (PKN) fracture model for rectangular fractures.
/// 
/// The PKN model assumes:
/// - Fixed fracture height
/// - Elliptical vertical cross-section
/// - Rectangular bi-wing fracture geometry
/// 
/// This implementation provides:
/// - No-loss Nordgren solution for fracture width and length
/// - Carter leakoff solution with dynamic fluid loss
/// - Net pressure calculations
/// - Fracture volume calculations
/// - Dimensionless time validation
/// 
/// References:
/// - Nordgren, R.P. (1972). "Propagation of a Vertical Hydraulic Fracture"
/// - Perkins, T.K., and Kern, L.R. (1961). "Widths of Hydraulic Fractures"
/// - Economides, M.J., et al. (2002). "Petroleum Production Systems, 2nd Edition"
/// </summary>
public static class PKNModel
{
    // Petroleum field units: see RadialModel for the common conversion constants.
    private const double CubicFeetPerBarrel = 5.6146;
    private const double LbfSecondPerSquareFootPerCentipoise = 2.0886e-5;
    private const double PoundsForcePerSquareFootPerPsi = 144.0;

    // Coefficients of the Nordgren (1972) no-loss elliptical solutions.
    private const double NordgrenNoLossLengthPrefactor = 0.68;
    private const double NordgrenNoLossWidthPrefactor = 2.5;

    // Ratio of average to maximum width in an elliptical PKN section.
    private const double AverageWidthFactor = 3.0 * Math.PI / 16.0;

    /// <summary>
    /// The dimensionless time from which the leakoff-dominated (high-leakoff)
    /// solutions apply.
    /// </summary>
    public const double LeakoffDominatedDimensionlessTime = 1.0;

    /// <summary>Dimensionless time below which the no-loss solutions apply.</summary>
    private const double NoLossDimensionlessTime = 0.01;

    /// <summary>
    /// Converts field units to the consistent unit set of the Nordgren
    /// solutions: the injection rate in cu ft/s, the viscosity in lb·s/ft²,
    /// the shear modulus in lbf/ft² and the time in s.
    /// </summary>
    private static void ToNordgrenConsistentUnits(
        double injectionRateBblPerMin, double viscosityCp, double shearModulusPsi, double timeMin,
        out double injectionRateCuFtPerSec, out double viscosityLbfSecPerSqFt,
        out double shearModulusLbfPerSqFt, out double timeSec)
    {
        // Rate: 20 bbl/min × 5.6146 / 60 gives 1.8715 cu ft/s. The Nordgren prefactors hold only
        // in this consistent set, so every input to their power laws must come through here.
        injectionRateCuFtPerSec = injectionRateBblPerMin * CubicFeetPerBarrel / 60.0;
        // 100 cP becomes 2.0886e-3 lbf·s/ft².
        viscosityLbfSecPerSqFt = viscosityCp * LbfSecondPerSquareFootPerCentipoise;
        // 1e6 psi becomes 1.44e8 lbf/ft². On the next line, 30 min becomes 1800 s.
        shearModulusLbfPerSqFt = shearModulusPsi * PoundsForcePerSquareFootPerPsi;
        timeSec = timeMin * 60.0;
    }

    /// <summary>
    /// Converts a leakoff coefficient written per root minute to one written
    /// per root second.
    /// </summary>
    private static double LeakoffCoefficientPerRootSecond(double leakoffFtPerRootMin)
    {
        // C·√t must give the same loss depth in either time unit, so C per √s is C per √min
        // divided by √60. For example, 0.003 ft/√min becomes about 3.873e-4 ft/√s.
        return leakoffFtPerRootMin / Math.Sqrt(60.0);
    }

    /// <summary>
    /// Calculate plane strain modulus from Young's modulus and Poisson's ratio.
    /// E' = E / (1 - nu²)
    /// </summary>
    /// <param name="E">Young's modulus [psi]</param>
    /// <param name="nu">Poisson's ratio [dimensionless]</param>
    /// <returns>Plane strain modulus [psi]</returns>
    public static double PlaneStrainModulus(double E, double nu)
    {
        // E = 4e6 psi with nu = 0.25 gives 4e6 / 0.9375 ≈ 4.267e6 psi.
        ValidateYoungsModulus(E);
        ValidatePoissonsRatio(nu);
        return E / (1.0 - nu * nu);
    }

    /// <summary>
    /// Calculate fracture width for PKN model.
    /// 
    /// The PKN model assumes a constant fracture height and an elliptical
    /// vertical cross section of the fracture.
    /// </summary>
    /// <param name="Q">Rate of the crosslinked slurry injection [bbl/min]</param>
    /// <param name="mu">Apparent viscosity at shear rates of over 100 1/s [cP]</param>
    /// <param name="L">Half of the fracture length - i.e., only one wing [ft]</param>
    /// <param name="E">Young's modulus for the rock [psi]</param>
    /// <returns>Fracture width [inches]</returns>
    public static double FractureWidth(double Q, double mu, double L, double E)
    {
        // Width grows with the fourth root of Q·mu·L/E, so doubling Q, mu or L raises it by about
        // 19 percent.
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureLength(L);
        ValidateYoungsModulus(E);

        // Formula from Economides, M. J. and Oligney, R. Unified Fracture Design,
        // 2002. Page 28.
        return 0.38 * Math.Pow(Q * mu * L / E, 0.25);
    }

    /// <summary>
    /// Calculate fracture width for PKN model where the leakoff is negligible.
    /// 
    /// The original analyses of the PKN and KGD models (i.e., Perkins and Kern,
    /// and Geertsma and De Klerk, respectively) ignored leakoff effects. The
    /// no-loss solution is used as a preliminary estimate of the fracture
    /// dimensions; where leakoff matters it must be accounted for.
    /// </summary>
    /// <param name="Q">Rate of the crosslinked slurry injection [bbl/min]</param>
    /// <param name="mu">Apparent viscosity at shear rates of over 100 1/s [cP]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="G">Shear modulus for the rock [psi]</param>
    /// <param name="nu">Poisson's ratio for the rock [dimensionless]</param>
    /// <param name="t">Pumping time interval [min]</param>
    /// <returns>Fracture width [inches]</returns>
    public static double FractureWidthNoLoss(double Q, double mu, double h, double G, double nu, double t)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidatePoissonsRatio(nu);
        ValidatePumpingTime(t);

        // Width grows with t^0.2, so doubling the pumping time widens the fracture by about 15
        // percent.
        ToNordgrenConsistentUnits(Q, mu, G, t,
            out double Qi, out double muE, out double Gi, out double tSec);

        // (1 - nu) converts the shear modulus to the plane strain form.
        double q = NordgrenNoLossWidthPrefactor * Math.Pow((1.0 - nu) * muE * Qi * Qi / (Gi * h), 0.2) * Math.Pow(tSec, 0.2);

        // Convert from expression in feet to inches.
        return 12.0 * q;
    }

    /// <summary>
    /// Calculate fracture width for PKN model with leakoff
    /// </summary>
    /// <param name="Q">Rate of the crosslinked slurry injection [bbl/min]</param>
    /// <param name="mu">Apparent viscosity at shear rates of over 100 1/s [cP]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="G">Shear modulus for the rock [psi]</param>
    /// <param name="nu">Poisson's ratio for the rock [dimensionless]</param>
    /// <param name="C">Leakoff rate coefficient [ft/minute^1/2]</param>
    /// <param name="t">Pumping time interval [min]</param>
    /// <returns>Fracture width [inches]</returns>
    public static double FractureWidthWithLeakoff(double Q, double mu, double h, double G, double nu, double C, double t)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidatePoissonsRatio(nu);
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);
        // Throws ArgumentException on C unless t_D ≥ 1, so this width is never returned for a job
        // below the leakoff-dominated range.
        EnsureLeakoffDominated(Q, mu, h, G, nu, C, t, nameof(FractureWidthNoLoss), nameof(FractureWidthCarter));

        ToNordgrenConsistentUnits(Q, mu, G, t,
            out double Qi, out double muE, out double Gi, out double tSec);
        // Seconds basis, to match tSec from the conversion above.
        double cPerRootSec = LeakoffCoefficientPerRootSecond(C);

        // Formula from ePerf documentation - Section 3.2 - The PKN model.
        const double leakoffWidthCoefficient = 31.006276680299816;

        double A = 2.0 * (1.0 - nu) * muE * Qi * Qi;
        double B = leakoffWidthCoefficient * Gi * cPerRootSec * h;
        // Once leakoff dominates, width grows only with t^(1/8), so doubling the time widens it by
        // about 9 percent.
        double q = 4.0 * Math.Pow(A / B, 0.25) * Math.Pow(tSec, 0.125);

        // Convert from expression in feet to inches.
        return 12.0 * q;
    }

    /// <summary>
    /// Calculate fracture width for PKN model (after Carter).
    /// 
    /// The Carter model assumed the simple PKN geometry (of constant height and
    /// an elliptical cross section) and added leakoff. Using a balance between
    /// the injection rate and leakoff - area under the wings and in the volume of
    /// fracture fluid - he managed to give an equation for estimating the volume
    /// created during the frac job.
    /// </summary>
    /// <param name="Q1">Injection rate [bbl/min]</param>
    /// <param name="mu">Apparent viscosity at shear rates of over 100 1/s [cP]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="G">Shear modulus for the rock [psi]</param>
    /// <param name="nu">Poisson's ratio for the rock [dimensionless]</param>
    /// <param name="C">Leakoff rate coefficient [ft/minute^1/2]</param>
    /// <param name="t">Pumping time interval [min]</param>
    /// <param name="S_p">Spurt loss [ft³/ft²]</param>
    /// <returns>Fracture width [inches]</returns>
    public static double FractureWidthCarter(double Q1, double mu, double h, double G, double nu, double C, double t, double S_p = 0.0)
    {
        ValidateInjectionRate(Q1);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidatePoissonsRatio(nu);
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);
        // The default spurt loss of zero leaves only the Carter √t loss in the balance.
        FracBounds.SpurtLoss.Validate(S_p, nameof(S_p));

        // The length is solved first and the width follows from it. The width is then evaluated at
        // twice the rate, the same call the length iteration makes, so both come from one
        // relation.
        double L_f = FractureLengthCarter(Q1, mu, h, G, nu, C, t, S_p);   // [ft]
        // G = 1e6 psi with nu = 0.25 gives E = 2.5e6 psi.
        double E = YoungsModulusFromShear(G, nu);                         // [psi]

        // Formula from Economides, M. J. and Oligney, R. Unified Fracture Design,
        // 2002. Page 29.
        return FractureWidth(2 * Q1, mu, L_f, E);
    }

    /// <summary>
    /// Calculate fracture half length for PKN model (without leakoff).
    /// 
    /// Nordgren's no-loss solution, derived with mass conservation and no
    /// fluid loss through the rock matrix.
    /// </summary>
    /// <param name="Q">Rate of the crosslinked slurry injection [bbl/min]</param>
    /// <param name="mu">Apparent viscosity at shear rates of over 100 1/s [cP]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="G">Shear modulus for the rock [psi]</param>
    /// <param name="nu">Poisson's ratio for the rock [dimensionless]</param>
    /// <param name="t">Pumping time interval [min]</param>
    /// <returns>Fracture half length [ft]</returns>
    public static double FractureLengthNoLoss(double Q, double mu, double h, double G, double nu, double t)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidatePoissonsRatio(nu);
        ValidatePumpingTime(t);

        // Length grows with t^0.8, so doubling the pumping time lengthens the fracture by about 74
        // percent.
        ToNordgrenConsistentUnits(Q, mu, G, t,
            out double Qi, out double muE, out double Gi, out double tSec);

        // (1 - nu) converts the shear modulus to the plane strain form.
        return NordgrenNoLossLengthPrefactor
            * Math.Pow(Gi * Qi * Qi * Qi / ((1.0 - nu) * muE * Math.Pow(h, 4.0)), 0.2)
            * Math.Pow(tSec, 0.8);
    }

    /// <summary>
    /// Calculate fracture half length for PKN model with leakoff
    /// </summary>
    /// <param name="Q">Rate of the crosslinked slurry injection [bbl/min]</param>
    /// <param name="mu">Apparent viscosity at shear rates of over 100 1/s [cP]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="G">Shear modulus for the rock [psi]</param>
    /// <param name="nu">Poisson's ratio for the rock [dimensionless]</param>
    /// <param name="C">Leakoff rate coefficient [ft/minute^1/2]</param>
    /// <param name="t">Pumping time interval [min]</param>
    /// <returns>Fracture half length [ft]</returns>
    public static double FractureLengthWithLeakoff(double Q, double mu, double h, double G, double nu, double C, double t)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidatePoissonsRatio(nu);
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);
        // Throws on C unless t_D ≥ 1. The closed form below stays in minutes: C in ft/√min, t in
        // min and Q in cu ft/min give feet, so no seconds conversion is needed. For example, Q =
        // 20, t = 30, C = 0.003 and h = 100 give about 652.6 ft.
        EnsureLeakoffDominated(Q, mu, h, G, nu, C, t, nameof(FractureLengthNoLoss), nameof(FractureLengthCarter));

        // Formula from ePerf documentation - Section 3.2 - The PKN model.
        return Q * CubicFeetPerBarrel * Math.Sqrt(t) / (Math.PI * C * h);
    }

    /// <summary>
    /// Calculate fracture half length for PKN model (after Carter).
    /// 
    /// The length is solved from Carter's balance between the injected volume,
    /// the fracture volume and the fluid lost through the fracture faces,
    /// starting from the no-loss length.
    /// </summary>
    /// <param name="Q1">Rate of the crosslinked slurry injection [bbl/min]</param>
    /// <param name="mu">Apparent viscosity at shear rates of over 100 1/s [cP]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="G">Shear modulus for the rock [psi]</param>
    /// <param name="nu">Poisson's ratio for the rock [dimensionless]</param>
    /// <param name="C">Leakoff rate coefficient [ft/minute^1/2]</param>
    /// <param name="t">Pumping time interval [min]</param>
    /// <param name="S_p">Spurt loss [ft³/ft²]</param>
    /// <returns>Fracture half length [ft]</returns>
    public static double FractureLengthCarter(double Q1, double mu, double h, double G, double nu, double C, double t, double S_p = 0.0)
    {
        ValidateInjectionRate(Q1);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidatePoissonsRatio(nu);
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);
        FracBounds.SpurtLoss.Validate(S_p, nameof(S_p));

        ToNordgrenConsistentUnits(Q1, mu, G, t,
            out double Qi, out double muE, out double Gi, out double tSec);
        // Seconds basis, to match tSec.
        double cPerRootSec = LeakoffCoefficientPerRootSecond(C);
        double E = YoungsModulusFromShear(G, nu);

        // One step of Carter's area balance. It takes a trial half-length and returns the
        // half-length implied by the width at that trial length; the solver repeats this until the
        // two agree.
        Func<double, double> nextLength = length =>
        {
            // Twice the rate, the same call FractureWidthCarter makes, so its width matches the
            // length solved here. A trial length outside the half-length bounds throws from
            // FractureWidth.
            double wMaxInch = FractureWidth(2.0 * Q1, mu, length, E);
            double wMaxFt = wMaxInch / 12.0;
            // With S_p = 0 this reduces to (3π/4)·wMax; spurt loss adds 8·S_p.
            double wave = (3.0 * Math.PI / 4.0) * wMaxFt + 8.0 * S_p;
            // Carter's dimensionless group, in seconds throughout. It rises with C and √t and
            // falls as the width grows.
            double x = 8.0 * cPerRootSec * Math.Sqrt(Math.PI * tSec) / wave;

            // Length in feet, from the rate in cu ft/s and C per √s.
            return Qi * wave * CarterAreaBalance.Bracket(x) / (16.0 * Math.PI * h * cPerRootSec * cPerRootSec);
        };

        // The no-loss length starts the iteration.
        double seed = FractureLengthNoLoss(Q1, mu, h, G, nu, t);
        // The returned length is the point where nextLength gives back its own input, so the
        // Carter width evaluated there is consistent with it.
        return CarterAreaBalance.SolveFixedPoint(nextLength, seed, "the PKN fracture length");
    }

    /// <summary>
    /// Young's modulus implied by the shear modulus and Poisson's ratio.
    /// </summary>
    private static double YoungsModulusFromShear(double G, double nu)
    {
        // Inverse of the G = E / (2(1 + nu)) used in NetPressure. G = 1e6 psi and nu = 0.25 give
        // 2.5e6 psi.
        return 2.0 * G * (1.0 + nu);
    }

    /// <summary>
    /// Confirms that a result taken from the leakoff-dominated branch is being
    /// asked of a job that has reached that branch, so neither result is silently
    /// applied outside its validity.
    /// </summary>
    private static void EnsureLeakoffDominated(double Q, double mu, double h, double G, double nu, double C, double t,
        string noLossAlternative, string carterAlternative)
    {
        double td = DimensionlessTime(Q, mu, h, G, nu, C, t);
        // A t_D exactly at the threshold passes. The message uses the invariant culture, so its
        // numbers do not depend on the thread culture.
        if (td < LeakoffDominatedDimensionlessTime)
        {
            throw new ArgumentException(
                string.Create(CultureInfo.InvariantCulture,
                    $"The high-leakoff limit applies only for t_D >= {LeakoffDominatedDimensionlessTime}; "
                    + $"computed t_D is {td:G4} at C = {C:G4} ft/√min and t = {t:G4} min. "
                    + $"Use PKNModel.{carterAlternative} for the answer over the whole range, "
                    + $"or PKNModel.{noLossAlternative} for t_D < {NoLossDimensionlessTime}."),
                nameof(C));
        }
    }

    /// <summary>
    /// Calculate net pressure for rectangular fracture (PKN)
    /// </summary>
    /// <param name="w">Maximum/central fracture width [inches]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="E">Young's modulus [psi]</param>
    /// <param name="nu">Poisson's ratio (dimensionless)</param>
    /// <returns>Net pressure [psi]</returns>
    public static double NetPressure(double w, double h, double E, double nu)
    {
        ValidateFractureWidth(w);
        ValidateFractureHeight(h);
        ValidateYoungsModulus(E);
        ValidatePoissonsRatio(nu);

        double width_ft = w / 12.0;
        double G = E / (2.0 * (1.0 + nu));

        // For the same inputs this equals NetPressureFromPlaneMod, since G/(1 − nu) = E'/2. For
        // example, w = 0.24 in, h = 100 ft, E = 4e6 psi and nu = 0.25 give G = 1.6e6 psi and 0.02
        // × 1.6e6 / 75 ≈ 426.7 psi.
        return (width_ft * G) / ((1.0 - nu) * h);
    }

    /// <summary>
    /// Calculate net pressure from plane strain modulus (PKN)
    /// </summary>
    public static double NetPressureFromPlaneMod(double w, double h, double EPrime)
    {
        ValidateFractureWidth(w);
        ValidateFractureHeight(h);
        ValidatePlaneStrainModulus(EPrime);

        double width_ft = w / 12.0;
        // Width in feet over height in feet leaves psi. For example, 0.24 in, 100 ft and E' =
        // 4.267e6 psi give about 426.7 psi.
        return EPrime * width_ft / (2.0 * h);
    }

    /// <summary>
    /// Calculate fracture volume for rectangular PKN fracture
    /// </summary>
    /// <param name="w">Maximum/central width [inches]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="L">Fracture length (half-length) [ft]</param>
    /// <returns>Fracture volume [bbl]</returns>
    public static double FractureVolume(double w, double h, double L)
    {
        ValidateFractureWidth(w);
        ValidateFractureHeight(h);
        ValidateFractureLength(L);

        double w_ft = w / 12.0;
        // The average width is 3π/16 ≈ 0.589 of the maximum. For example, 0.24 in, 100 ft and 500
        // ft give about 589 cu ft, or 104.9 bbl.
        double volumeCuFt = AverageWidthFactor * w_ft * h * L;

        return volumeCuFt / CubicFeetPerBarrel;
    }

    /// <summary>
    /// Calculate average width from maximum width (elliptical shape)
    /// </summary>
    /// <param name="wMax">Maximum width [ length ]</param>
    /// <returns>Average width [ length ]</returns>
    public static double AverageWidth(double wMax)
    {
        ValidateFractureWidth(wMax);
        // Unit-free ratio, so the result carries whatever unit wMax was given in.
        return wMax * AverageWidthFactor;
    }

    /// <summary>
    /// Calculate the PKN dimensionless time for leakoff-dominated fractures.
    ///
    /// The PKN interpretation uses Carter's leakoff coefficient
    /// [ft/min^(1/2)]; the high-leakoff solutions require t_D >= 1.
    /// </summary>
    /// <param name="Q">Injection rate [bbl/min]</param>
    /// <param name="mu">Apparent viscosity [cP]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="G">Shear modulus [psi]</param>
    /// <param name="nu">Poisson's ratio [dimensionless]</param>
    /// <param name="C">Leakoff coefficient [ft/min^(1/2)]</param>
    /// <param name="t">Pumping time interval [min]</param>
    /// <returns>Dimensionless time t_D [dimensionless]</returns>
    public static double DimensionlessTime(double Q, double mu, double h, double G,
        double nu, double C, double t)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidatePoissonsRatio(nu);
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);

        ToNordgrenConsistentUnits(Q, mu, G, t,
            out double Qi, out double muE, out double Gi, out double tSec);
        // Seconds basis, to match tSec.
        double cPerRootSec = LeakoffCoefficientPerRootSecond(C);

        // C enters to the fifth power, so t_D scales as C^(10/3) and doubling C multiplies t_D by
        // about 10. t_D is linear in pumping time.
        double A = (1.0 - nu) * muE * Qi * Qi / (32.0 * Math.Pow(cPerRootSec, 5.0) * h * Gi);
        double cube = 9.869604401089358 * Math.Pow(A, 2.0 / 3.0);

        return tSec / cube;
    }

    /// <summary>
    /// Validates Young's modulus value.
    ///
    /// Stored internally as psi.
    /// </summary>
    private static void ValidateYoungsModulus(double E)
    {
        FracBounds.YoungsModulus.Validate(E, nameof(E));
    }

    /// <summary>
    /// Validates shear modulus value.
    ///
    /// Stored internally as psi.
    /// </summary>
    private static void ValidateShearModulus(double G)
    {
        FracBounds.ShearModulus.Validate(G, nameof(G));
    }

    /// <summary>
    /// Validates plane-strain modulus value.
    ///
    /// This is a composite modulus quantity and is not yet covered by the core
    /// frac numeric bounds package.
    /// </summary>
    private static void ValidatePlaneStrainModulus(double EPrime)
    {
        // A bare positivity check; no upper limit applies to E'.
        if (EPrime <= 0)
            throw new ArgumentOutOfRangeException(nameof(EPrime), EPrime, "Plane strain modulus must be positive");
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
    /// Validates fracture length value.
    ///
    /// This value is treated as the fracture half-length used by the model.
    ///
    /// Stored internally as feet.
    ///
    /// Delegates to the typed half-length bounds rule.
    /// </summary>
    private static void ValidateFractureLength(double L)
    {
        FracBounds.HalfLength.Validate(L, nameof(L));
    }

    /// <summary>
    /// Validates fracture height value.
    ///
    /// Stored internally as feet.
    ///
    /// Delegates to the typed height bounds rule.
    /// </summary>
    private static void ValidateFractureHeight(double h)
    {
        FracBounds.Height.Validate(h, nameof(h));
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

    /// <summary>
    /// Solves the PKN model using Nordgren's numerical integration at a
    /// dimensionless time, returning the dimensionless length and the
    /// dimensionless well width.
    ///
    /// This is not the closed-form limit exposed by
    /// <see cref="FractureWidthNoLoss(double, double, double, double, double, double)"/>
    /// and <see cref="FractureLengthNoLoss(double, double, double, double, double, double)"/>.
    /// </summary>
    /// <param name="tD">Dimensionless time t_D of the job being evaluated.</param>
    public static NordgrenNumericalFracture FractureNordgrenNumerical(double tD)
    {
        // Written as !(tD > 0) so that NaN, which fails every comparison, is rejected along with
        // zero and negatives.
        if (!(tD > 0) || double.IsInfinity(tD))
        {
            throw new ArgumentOutOfRangeException(nameof(tD),
                tD, "Dimensionless time must be positive and finite.");
        }

        NordgrenNumericalSolver.NordgrenNumericalState state
            = NordgrenNumericalSolver.At(tD, true);
        return new NordgrenNumericalFracture(state.Length, state.WellWidth);
    }

    /// <summary>
    /// Solves the PKN model using Nordgren's numerical integration at a
    /// specific job, returning actual geometry rather than the dimensionless
    /// result of <see cref="NordgrenNumericalSolver"/>.
    /// </summary>
    /// <param name="Q">Slurry injection rate [bbl/min]</param>
    /// <param name="mu">Apparent slurry viscosity at the model's characteristic
    /// shear rate [cP]</param>
    /// <param name="h">Fracture height [ft]</param>
    /// <param name="G">Shear modulus of the rock [psi]</param>
    /// <param name="nu">Poisson's ratio [unitless]</param>
    /// <param name="C">Carter leakoff coefficient [ft/min^(1/2)]</param>
    /// <param name="t">Injection time [min]</param>
    public static NordgrenNumericalGeometry FractureNordgrenNumerical(double Q, double mu,
        double h, double G, double nu, double C, double t)
    {
        // DimensionlessTime runs first as the argument and validates every input before
        // NordgrenScales uses them.
        NordgrenNumericalFracture state = FractureNordgrenNumerical(
            DimensionlessTime(Q, mu, h, G, nu, C, t));
        // The scales do not depend on time; only t_D carries the pumping time.
        NordgrenScales(Q, mu, h, G, nu, C,
            out double lengthScaleFt, out double widthScaleFt);
        // The well width is dimensionless; multiply by the width scale (in feet)
        // and by 12 to get the inch output convention used everywhere else.
        return new NordgrenNumericalGeometry(
            lengthScaleFt * state.Length, widthScaleFt * state.WellWidth * 12.0);
    }

    /// <summary>
    /// The nondimensionalization scales of Nordgren's method, in feet, used to
    /// convert the dimensionless coordinates to the job's own.
    /// </summary>
    private static void NordgrenScales(double injectionRateBblPerMin, double viscosityCp, double heightFt,
        double shearModulusPsi, double poissonsRatio, double leakoffFtPerRootMin,
        out double lengthScaleFt, out double widthScaleFt)
    {
        // Scale factors in the consistent unit set - see ToNordgrenConsistentUnits.
        ToNordgrenConsistentUnits(injectionRateBblPerMin, viscosityCp, shearModulusPsi, 1.0,
            out double Qi, out double muE, out double Gi, out _);
        // The conversion's time slot above is filled with 1.0 and discarded, since neither scale
        // depends on time. C is put on a per-√s basis to match the rest of the consistent set.
        double cPerRootSec = LeakoffCoefficientPerRootSecond(leakoffFtPerRootMin);

        double g1 = (1.0 - poissonsRatio) * muE / Gi;

        // The length scale grows as Q^(5/3) and falls as C^(-8/3) and h^(-4/3).
        lengthScaleFt = Math.PI * Math.Pow(
            g1 * Math.Pow(Qi, 5.0) / (256.0 * Math.Pow(cPerRootSec, 8.0) * Math.Pow(heightFt, 4.0)), 1.0 / 3.0);
        // The width scale goes as (Q²/(C²·h))^(1/3). It is in feet; the dimensionless well width
        // is multiplied by it.
        widthScaleFt = Math.Pow(
            16.0 * g1 * Qi * Qi / (cPerRootSec * cPerRootSec * heightFt), 1.0 / 3.0);
    }
}
