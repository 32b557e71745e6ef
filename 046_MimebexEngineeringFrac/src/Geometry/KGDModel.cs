using System.Globalization;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Frac.Leakoff;

namespace Mimebex.Engineering.Frac.Geometry;

/// <summary>
/// Khristianovich-Geertsma-de Klerk (KGD) 2D fracture model.
///
/// All formulas use oilfield units (ft, in, bbl, psi, cp).
/// </summary>
public static class KGDModel
{
    /// <summary>
    /// 1 barrel in cubic feet, converting fracture volume to barrels.
    /// </summary>
    private const double CubicFeetPerBarrel = 5.6146;

    /// <summary>
    /// 1 centipoise in Geertsma-consistent units (lbf·s/ft^2).
    /// </summary>
    private const double LbfSecondPerSquareFootPerCentipoise = 2.0886e-05;

    /// <summary>
    /// 1 psi in lbf/ft^2, converting elastic modulus from psi to Geertsma-consistent units.
    /// </summary>
    private const double PoundsForcePerSquareFootPerPsi = 144.0;

    /// <summary>
    /// Width prefactor of the KGD wellbore width w = 2.1 * (mu * Q * L^2 / (G * h))^(1/4).
    /// </summary>
    private const double GeertsmaLinearWidthPrefactor = 2.1;

    /// <summary>
    /// Dimensional coefficient of the general KGD width formula, in consistent units: ft, ft^3/s, lbf/ft^2, s.
    /// </summary>
    private const double GeertsmaGeneralWidthCoefficient = 26.73803043943842;

    /// <summary>
    /// The leakoff-dominated limit of the dimensionless leakoff number K_u; the high-leakoff length applies only at
    /// or above it.
    /// </summary>
    public const double LeakoffDominatedKu = 1.0;

    private static void ToGeertsmaConsistentUnits(
        double injectionRateBblPerMin,
        double viscosityCp,
        double modulusPsi,
        double timeMin,
        out double injectionRateCuFtPerSec,
        out double viscosityLbfSecPerSqFt,
        out double modulusLbfPerSqFt,
        out double timeSec)
    {
        // For example, 20 bbl/min becomes 20 * 5.6146 / 60, about 1.87 ft^3/s.
        injectionRateCuFtPerSec = injectionRateBblPerMin * CubicFeetPerBarrel / 60.0;
        viscosityLbfSecPerSqFt = viscosityCp * LbfSecondPerSquareFootPerCentipoise;
        modulusLbfPerSqFt = modulusPsi * PoundsForcePerSquareFootPerPsi;
        timeSec = timeMin * 60.0;
    }

    /// <summary>
    /// The KGD wellbore fracture width: w_w = 2.1 * (mu * Q * L^2 / (G * h))^(1/4).
    /// </summary>
    /// <param name="Q">Injection rate (bbl/min)</param>
    /// <param name="mu">Fluid viscosity (cp)</param>
    /// <param name="L">Fracture half-length (ft)</param>
    /// <param name="h">Fracture height (ft)</param>
    /// <param name="G">Shear modulus (psi)</param>
    /// <returns>Maximum fracture width (in)</returns>
    public static double FractureWidth(double Q, double mu, double L, double h, double G)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureLength(L);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);

        // Time is not used by the width, so 1.0 is passed and the converted value is discarded.
        ToGeertsmaConsistentUnits(Q, mu, G, 1.0, out var qFtPerSec, out var muLbfSec, out var gLbfPerFt, out _);
        // With Q in ft^3/s, mu in lbf*s/ft^2 and G in lbf/ft^2, the fourth root comes out in ft.
        var wInFt = GeertsmaLinearWidthPrefactor * Math.Pow((muLbfSec * qFtPerSec * L * L) / (gLbfPerFt * h), 0.25);

        return 12.0 * wInFt; // Convert to inches
    }

    /// <summary>
    /// The general KGD fracture width:
    /// w = (26.73803043943842 * (1 - nu) * mu * Q * L^2 / (G * h))^(1/4), with G = E / (2 (1 + nu)).
    /// </summary>
    /// <param name="Q">Injection rate (bbl/min)</param>
    /// <param name="mu">Fluid viscosity (cp)</param>
    /// <param name="L">Fracture half-length (ft)</param>
    /// <param name="h">Fracture height (ft)</param>
    /// <param name="E">Elastic Young's modulus (psi)</param>
    /// <param name="nu">Poisson's ratio (dimensionless)</param>
    /// <returns>Maximum fracture width (in)</returns>
    public static double FractureWidthGeneral(double Q, double mu, double L, double h, double E, double nu)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureLength(L);
        ValidateFractureHeight(h);
        ValidateYoungsModulus(E);
        ValidatePoissonsRatio(nu);

        // For example, E = 3,000,000 psi with nu = 0.25 gives G = 1,200,000 psi, which is then
        // converted like any shear modulus.
        var G = E / (2.0 * (1.0 + nu)); // Shear modulus (psi)
        ToGeertsmaConsistentUnits(Q, mu, G, 1.0, out var qFtPerSec, out var muLbfSec, out var gLbfPerFt, out _);
        var wInFt = Math.Pow(GeertsmaGeneralWidthCoefficient * (1.0 - nu) * muLbfSec * qFtPerSec * L * L / (gLbfPerFt * h),
            0.25);
        return 12.0 * wInFt; // Convert to inches
    }

    /// <summary>
    /// Calculates fracture width at a distance x along the fracture from center.
    /// </summary>
    /// <param name="ww">Fracture width at wellbore (in)</param>
    /// <param name="x">Distance from center (ft)</param>
    /// <param name="L">Fracture half-length (ft)</param>
    /// <returns>Width at distance x (in)</returns>
    public static double WidthAtPosition(double ww, double x, double L)
    {
        // Both width and length are validated before x. A negative x throws, but an x beyond the
        // tip does not.
        ValidateFractureWidth(ww);
        ValidateFractureLength(L);

        if (x < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(x), x, "Distance must be non-negative");
        }

        // Past the half-length there is no fracture, so the width is 0. At x = L exactly, the
        // profile below also gives 0.
        if (x > L)
        {
            return 0.0; // Outside fracture
        }

        // For example, x = 0.6 L gives sqrt(1 - 0.36) = 0.8, so 80% of the wellbore width.
        var ratio = x / L;
        return ww * Math.Sqrt(1.0 - ratio * ratio);
    }

    /// <summary>
    /// Fracture half-length of the leakoff-free KGD case: L = 2 * Q * t / (pi * h * w) with the wellbore width
    /// w = w0 * sqrt(L), solved in closed form as L = (2 * Q * t / (pi * h * w0))^(2/3).
    /// </summary>
    /// <param name="Q">Injection rate (bbl/min)</param>
    /// <param name="mu">Fluid viscosity (cp)</param>
    /// <param name="h">Fracture height (ft)</param>
    /// <param name="G">Shear modulus (psi)</param>
    /// <param name="t">Pumping time (min)</param>
    /// <returns>Fracture half-length (ft)</returns>
    public static double FractureLengthNoLoss(double Q, double mu, double h, double G, double t)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidatePumpingTime(t);

        ToGeertsmaConsistentUnits(Q, mu, G, t, out var qFtPerSec, out var muLbfSec, out var gLbfPerFt, out var tSec);
        // This is the width prefactor w0 evaluated at L = 1, since (L^2)^(1/4) = sqrt(L) is
        // factored out and w = w0 * sqrt(L).
        var wInFt = GeertsmaLinearWidthPrefactor * Math.Pow((muLbfSec * qFtPerSec) / (gLbfPerFt * h), 0.25);
        // Putting w = w0 * sqrt(L) into L = 2Qt/(pi h w) gives L^(3/2) = 2Qt/(pi h w0), hence the
        // 2/3 power.
        return Math.Pow(2.0 * qFtPerSec * tSec / (Math.PI * h * wInFt), 2.0 / 3.0);
    }

    /// <summary>
    /// Calculates fracture length for KGD model in the high-leakoff limit, valid for K_u = C * sqrt(t) / w &gt;= 1.
    /// </summary>
    /// <param name="Q">Injection rate (bbl/min)</param>
    /// <param name="mu">Fluid viscosity (cp)</param>
    /// <param name="h">Fracture height (ft)</param>
    /// <param name="G">Shear modulus (psi)</param>
    /// <param name="C">Leakoff coefficient (ft/sqrt(min))</param>
    /// <param name="t">Pumping time (min)</param>
    /// <returns>Fracture half-length (ft)</returns>
    public static double FractureLengthWithLeakoff(double Q, double mu, double h, double G, double C, double t)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);

        // Everything here stays in minutes: Q in ft^3/min, C in ft/sqrt(min) and t in min, so L
        // comes out in ft.
        var L = (Q * CubicFeetPerBarrel) * Math.Sqrt(t) / (2.0 * Math.PI * h * C);
        // FractureWidth checks this L against the half-length bounds, so a limit length outside
        // them throws there, before K_u is tested.
        var wwe = FractureWidth(Q, mu, L, h, G);
        var ku = DimensionlessKu(C, t, wwe);

        // The check is strict, so K_u exactly 1 is accepted.
        if (ku < LeakoffDominatedKu)
        {
            throw new ArgumentException(string.Create(CultureInfo.InvariantCulture,
                $"The high-leakoff limit applies only for K_u >= {LeakoffDominatedKu}; computed K_u is " +
                $"{ku:G4} at C = {C:G4} ft/√min, t = {t:G4} min and the limit's own half-length of {L:F0} ft. " +
                $"Use KGDModel.{nameof(FractureLengthCarter)} for the answer over the whole range, or KGDModel.{nameof(FractureLengthNoLoss)} " +
                $"when leakoff is negligible."), nameof(C));
        }
        return L;
    }

    /// <summary>
    /// The Carter-balanced fracture half-length: the fixed point of
    /// L = Q * w' * E(a) / (32 * pi * h * C^2) with w' = pi * w(L) + 8 * S_p and a = 8 * C * sqrt(pi * t) / w',
    /// where E is the Carter bracket. L is seeded at FractureLengthNoLoss, the leakoff-free root.
    /// </summary>
    /// <param name="Q">Flow rate into the fracture (bbl/min)</param>
    /// <param name="mu">Fluid viscosity (cp)</param>
    /// <param name="h">Fracture height (ft)</param>
    /// <param name="G">Shear modulus (psi)</param>
    /// <param name="C">Leakoff coefficient at the wall (ft/sqrt(min))</param>
    /// <param name="t">Pumping time (min)</param>
    /// <param name="S_p">Spurt Loss (ft^3/ft^2); defaults to 0</param>
    /// <returns>Fracture half-length (ft)</returns>
    public static double FractureLengthCarter(double Q, double mu, double h, double G, double C, double t, double S_p = 0.0)
    {
        ValidateInjectionRate(Q);
        ValidateViscosity(mu);
        ValidateFractureHeight(h);
        ValidateShearModulus(G);
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);
        FracBounds.SpurtLoss.Validate(S_p, nameof(S_p));

        // The balance is evaluated in seconds, so C must be rescaled to match.
        ToGeertsmaConsistentUnits(Q, mu, G, t, out var qFtPerSec, out var muLbfSec, out var gLbfPerFt, out var tSec);

        // Since sqrt(min) = sqrt(60) * sqrt(s), dividing by sqrt(60) converts; for example, 0.003
        // ft/sqrt(min) becomes about 0.000387 ft/sqrt(s).
        var cFtPerSqrtSec = C / Math.Sqrt(60.0);

        // Seeded at the leakoff-free half-length.
        return CarterAreaBalance.SolveFixedPoint(
            length =>
            {
                // FractureWidth returns inches, so the result is divided by 12. Each iterate is
                // also revalidated against the half-length bounds, and an iterate outside them
                // throws out of the solve.
                var wInFt = FractureWidth(Q, mu, length, h, G) / 12.0;
                var balance = Math.PI * wInFt + 8.0 * S_p;
                // This is the bracket argument a = 8 * C * sqrt(pi * t) / w'.
                var concentration = 8.0 * cFtPerSqrtSec * Math.Sqrt(Math.PI * tSec) / balance;
                // This is the map L -> Q * w' * E(a) / (32 * pi * h * C^2). The seed below is
                // evaluated once, before the first substitution.
                return qFtPerSec * balance * CarterAreaBalance.Bracket(concentration)
                    / (32.0 * Math.PI * h * cFtPerSqrtSec * cFtPerSqrtSec);
            },
            FractureLengthNoLoss(Q, mu, h, G, t),
            "the KGD fracture length");
    }

    /// <summary>
    /// Calculates net pressure for KGD model: p_net = 2 * G * w / (3 * L).
    /// </summary>
    /// <param name="ww">Fracture width at wellbore (in)</param>
    /// <param name="L">Fracture half-length (ft)</param>
    /// <param name="G">Shear modulus (psi)</param>
    /// <returns>Net pressure (psi)</returns>
    public static double NetPressure(double ww, double L, double G)
    {
        ValidateFractureWidth(ww);
        ValidateFractureLength(L);
        ValidateShearModulus(G);

        var wInFt = ww / 12.0;
        // For example, ww = 0.2 in, L = 500 ft and G = 1,200,000 psi give 2 * 1,200,000 * 0.01667
        // / 1,500, about 26.7 psi.
        return 2.0 * G * wInFt / (3.0 * L);
    }

    /// <summary>
    /// Calculates the injection pressure at the wellbore: p = S + p_net.
    /// </summary>
    /// <param name="S">Tectonic stress (psi)</param>
    /// <param name="ww">Fracture width (in)</param>
    /// <param name="L">Fracture half-length (ft)</param>
    /// <param name="G">Shear modulus (psi)</param>
    /// <returns>Injection pressure (psi)</returns>
    public static double InjectionPressure(double S, double ww, double L, double G)
    {
        // Only the sign of S is checked here. Width, length and modulus are validated inside
        // NetPressure.
        if (S < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(S), S, "Tectonic stress must be non-negative");
        }

        var pNet = NetPressure(ww, L, G);
        return S + pNet;
    }

    /// <summary>
    /// Calculates fracture volume for KGD model: V = (pi/2) * w * h * L over both wings of the elliptical
    /// cross-section.
    /// </summary>
    /// <param name="ww">Fracture width at wellbore (in)</param>
    /// <param name="h">Fracture height (ft)</param>
    /// <param name="L">Fracture half-length (ft)</param>
    /// <returns>Volume (bbl)</returns>
    public static double FractureVolume(double ww, double h, double L)
    {
        ValidateFractureWidth(ww);
        ValidateFractureHeight(h);
        ValidateFractureLength(L);

        var wInFt = ww / 12.0;
        // For example, ww = 0.2 in, h = 100 ft and L = 500 ft give about 1,309 ft^3, or about 233
        // bbl.
        return Math.PI / 2.0 * wInFt * h * L / CubicFeetPerBarrel;
    }

    /// <summary>
    /// Calculates average width of the elliptical profile: w_max * pi/4.
    /// </summary>
    /// <param name="wMax">Maximum fracture width (in)</param>
    /// <returns>Average fracture width (in)</returns>
    public static double AverageWidth(double wMax)
    {
        ValidateFractureWidth(wMax);

        // For example, a 0.2 in maximum width averages about 0.157 in.
        return wMax * Math.PI / 4.0;
    }

    /// <summary>
    /// Dimensionless leakoff number K_u = C * sqrt(t) / w_we, compared against
    /// <see cref="LeakoffDominatedKu"/>.
    /// </summary>
    /// <param name="C">Leakoff coefficient (ft/sqrt(min))</param>
    /// <param name="t">Pumping time (min)</param>
    /// <param name="wwe">Equilibrium zero-leakoff fracture width (in)</param>
    /// <returns>Dimensionless leakoff number (dimensionless)</returns>
    public static double DimensionlessKu(double C, double t, double wwe)
    {
        ValidateLeakoffCoefficient(C);
        ValidatePumpingTime(t);
        ValidateFractureWidth(wwe);

        var wweInFt = wwe / 12.0;
        // The width is converted from inches to ft so K_u is dimensionless. For example, C = 0.003
        // at t = 100 min over 0.2 in gives 0.03 / 0.01667 = 1.8.
        return C * Math.Sqrt(t) / wweInFt;
    }

    /// <summary>
    /// Dimensionless fracture length K_L = C * L * h / (Q * sqrt(t)), Q converted to ft^3/min.
    /// </summary>
    /// <param name="C">Leakoff coefficient (ft/sqrt(min))</param>
    /// <param name="L">Fracture length (ft)</param>
    /// <param name="h">Fracture height (ft)</param>
    /// <param name="Q">Injection rate (bbl/min)</param>
    /// <param name="t">Time (min)</param>
    /// <returns>K_L (dimensionless)</returns>
    public static double DimensionlessKL(double C, double L, double h, double Q, double t)
    {
        ValidateLeakoffCoefficient(C);
        ValidateFractureLength(L);
        ValidateFractureHeight(h);
        ValidateInjectionRate(Q);
        ValidatePumpingTime(t);

        // Q times 5.6146 is in ft^3/min, which matches C in ft/sqrt(min) and t in min.
        return C * L * h / (Q * CubicFeetPerBarrel * Math.Sqrt(t));
    }

    private static void ValidateYoungsModulus(double E)
    {
        FracBounds.YoungsModulus.Validate(E, nameof(E));
    }

    private static void ValidateShearModulus(double G)
    {
        FracBounds.ShearModulus.Validate(G, nameof(G));
    }

    private static void ValidatePoissonsRatio(double nu)
    {
        FracBounds.PoissonsRatio.Validate(nu, nameof(nu));
    }

    private static void ValidateInjectionRate(double Q)
    {
        FracBounds.InjectionRate.Validate(Q, nameof(Q));
    }

    private static void ValidateViscosity(double mu)
    {
        FracBounds.FluidViscosity.Validate(mu, nameof(mu));
    }

    private static void ValidateFractureLength(double L)
    {
        FracBounds.HalfLength.Validate(L, nameof(L));
    }

    private static void ValidateFractureHeight(double h)
    {
        FracBounds.Height.Validate(h, nameof(h));
    }

    private static void ValidateFractureWidth(double w)
    {
        FracBounds.Width.Validate(w, nameof(w));
    }

    private static void ValidateLeakoffCoefficient(double C)
    {
        FracBounds.LeakoffCoefficient.Validate(C, nameof(C));
    }

    private static void ValidatePumpingTime(double t)
    {
        TimeBounds.PumpingMinutes.Validate(t, nameof(t));
    }
}
