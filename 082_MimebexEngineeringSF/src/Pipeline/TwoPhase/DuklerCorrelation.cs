/*
 * Computes Dukler two-phase liquid holdup and pressure gradient from rates, diameter, densities
 * and viscosities. The public entry points validate inputs first, then Solve turns superficial
 * velocities into a no-slip liquid fraction and a mixture viscosity, and bisects for the holdup at
 * which the chart value, read at the Reynolds number built from that holdup's density, equals the
 * holdup itself. HoldupFromChart reads the static holdup table, interpolating in log space across
 * both the fraction and the Reynolds axis. PressureGradient reuses the solved state to form a
 * friction term and adds a hydrostatic term from the mixture density.
 */
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.SF.Pipeline.TwoPhase;

/// <summary>
/// Dukler holdup correlation (1964).
/// </summary>
public static class DuklerCorrelation
{
    // Lambda portion of the chart (Dukler Fig 3 basis).
    private static readonly double[] ChartLambda =
        { .001, .002, .005, .01, .02, .03, .05, .07, .1, .15, .2, .3, .4, .5, 1.0 };

    // Re_k_M portion of the chart.
    private static readonly double[] ChartReynolds =
        { 100, 500, 1e3, 2.5e3, 5e3, 10e3, 25e3, 50e3, 100e3, 200e3 };

    // One row of holdup values per Re_k_M curve, matching ChartLambda column by column.
    private static readonly double[][] ChartHoldup =
    {
        new[] { .3589, .4377, .5318, .571, .601, .6205, .6334, .646, .6745, .713, .7475, .8077, .8496, .8907, 1.0 },
        new[] { .1462, .2097, .2944, .3471, .3996, .4327, .4743, .5042, .5419, .5909, .6333, .7066, .7729, .8234, 1.0 },
        new[] { .0779, .1245, .205, .2757, .3373, .3647, .4033, .4321, .4672, .5166, .5649, .6522, .7221, .7847, 1.0 },
        new[] { .0425, .0764, .144, .2101, .2647, .2919, .3238, .3514, .3951, .4519, .505, .6003, .683, .755, 1.0 },
        new[] { .0258, .0497, .1105, .1746, .2369, .2693, .3039, .3377, .3951, .4519, .505, .6003, .683, .755, 1.0 },
        new[] { .0165, .0339, .0843, .1412, .2025, .2342, .2728, .301, .3439, .4023, .4574, .5617, .6448, .7205, 1.0 },
        new[] { .01, .0205, .0535, .0958, .1444, .1737, .2129, .2423, .2844, .3385, .3922, .5001, .593, .6765, 1.0 },
        new[] { .00611, .0124, .0316, .061, .1016, .1265, .1618, .1896, .2313, .2898, .3436, .4425, .5426, .6342, 1.0 },
        new[] { .00412, .00787, .0185, .0353, .0611, .0804, .11, .1354, .1768, .2319, .2867, .39, .4916, .5862, 1.0 },
        new[] { .00221, .00412, .00939, .0175, .0326, .045, .0672, .0884, .1229, .1712, .222, .3238, .4283, .5303, 1.0 },
    };

    /// <summary>
    /// Gc is the lbm·ft/(lbf·s²) constant, so 2·Gc is the 64.348 in the friction formula; the
    /// second constant turns centipoise into lbm/(ft·s), so the Reynolds number comes out
    /// dimensionless.
    /// </summary>
    private const double Gc = 32.174;
    private const double CentipoiseToLbmPerFtS = 0.00067197;

    /// <summary>
    /// Decimal liquid holdup YL from Procedure 4.6 (Dukler).
    /// </summary>
    public static double LiquidHoldup(
        double gasRate,
        double gasSpecificGravity,
        double liquidRate,
        double pipeDiameter,
        double gasDensity,
        double liquidDensity,
        double gasViscosity,
        double liquidViscosity)
    {
        // Solve does no checks of its own, so validation must run before it.
        ValidateInputs(gasRate, gasSpecificGravity, liquidRate, pipeDiameter,
                       gasDensity, liquidDensity, gasViscosity, liquidViscosity);

        return Solve(gasRate, gasSpecificGravity, liquidRate, pipeDiameter,
                     gasDensity, liquidDensity, gasViscosity, liquidViscosity).Holdup;
    }

    /// <summary>
    /// Total pressure gradient in psi/ft (inclination adds hydrostatic head; 0 for horizontal).
    /// </summary>
    public static double PressureGradient(
        double gasRate,
        double gasSpecificGravity,
        double liquidRate,
        double pipeDiameter,
        double gasDensity,
        double liquidDensity,
        double gasViscosity,
        double liquidViscosity,
        double inclination = 0.0)
    {
        ValidateInputs(gasRate, gasSpecificGravity, liquidRate, pipeDiameter,
                       gasDensity, liquidDensity, gasViscosity, liquidViscosity);

        var state = Solve(gasRate, gasSpecificGravity, liquidRate, pipeDiameter,
                          gasDensity, liquidDensity, gasViscosity, liquidViscosity);

        // Pipe diameter arrives in inches; the friction term needs feet.
        var diameterFt = pipeDiameter / 12.0;
        var fk = NoSlipFrictionFactor(state.ReynoldsK);
        var phi = FrictionFactorRatio(state.LambdaL);

        // Procedure 4.2 / 4.4 friction term (dp/dL friction = f_k * phi * rho_k * V^2 / (64.348 * D) / 144).
        var frictionGradient = fk * phi * state.RhoK * state.Vm * state.Vm / (2.0 * Gc * diameterFt) / 144.0;

        // This is the in-situ holdup, not the no-slip fraction. Solve keeps it within [0, 1],
        // which MixtureDensity requires.
        var rhoM = MixtureDensity(liquidDensity, gasDensity, state.Holdup);
        // Inclination is in degrees, and sin(0) = 0, so horizontal pipe gets friction only.
        // Dividing lb/ft³ by 144 gives psi/ft; for example, rhoM = 50 at 90° gives about 0.347
        // psi/ft.
        var inclinationGradient = rhoM * Math.Sin(inclination * Math.PI / 180.0) / 144.0;

        var total = frictionGradient + inclinationGradient;
        TwoPhaseGradientGuard.ValidateTotal(frictionGradient, inclinationGradient, total);
        return total;
    }

    /// <summary>
    /// No-slip liquid volume fraction λ_L = V_SL / (V_SG + V_SL) (Procedure 4.2 step 5).
    /// </summary>
    public static double NoSlipLiquidFraction(
        double gasRate,
        double gasSpecificGravity,
        double liquidRate,
        double pipeDiameter,
        double gasDensity)
    {
        // Only diameter, gravity and gas density are checked here; the rates pass straight to the
        // velocity helper.
        if (pipeDiameter <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(pipeDiameter), "Pipe diameter must be positive.");
        GravityBounds.Gas.Validate(gasSpecificGravity, nameof(gasSpecificGravity));
        if (gasDensity <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(gasDensity), "Gas density must be positive.");

        var (superficialLiquid, superficialGas) =
            TwoPhaseSuperficialVelocities.Of(gasRate, gasSpecificGravity, liquidRate, pipeDiameter, gasDensity);

        var total = superficialLiquid + superficialGas;
        // If both superficial velocities are effectively zero, 0/0 is avoided: any positive liquid
        // rate counts as all liquid, otherwise as all gas.
        if (total < 1e-10)
            return liquidRate > 0.0 ? 1.0 : 0.0;

        return superficialLiquid / total;
    }

    /// <summary>
    /// Mixture density rho_M = rho_L * YL + rho_G * (1 - YL).
    /// </summary>
    public static double MixtureDensity(double liquidDensity, double gasDensity, double liquidHoldup)
    {
        if (liquidHoldup < 0.0 || liquidHoldup > 1.0)
            throw new ArgumentOutOfRangeException(nameof(liquidHoldup), "Liquid holdup must be between 0 and 1.");

        return liquidDensity * liquidHoldup + gasDensity * (1.0 - liquidHoldup);
    }

    /// <summary>
    /// Holdup interpolation on the Dukler chart using bilinear log-linear interpolation.
    /// </summary>
    public static double HoldupFromChart(double noSlipLiquidFraction, double reynoldsNumber)
    {
        if (!double.IsFinite(noSlipLiquidFraction) ||
            noSlipLiquidFraction < 0.0 || noSlipLiquidFraction > 1.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(noSlipLiquidFraction), "No-slip liquid fraction must be between 0 and 1.");
        }

        // Positive infinity passes this check and lands in the beyond-last-curve branch, where the
        // weight becomes 0.
        if (double.IsNaN(reynoldsNumber) || reynoldsNumber <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(reynoldsNumber), "Reynolds number must be positive.");

        var lambda = noSlipLiquidFraction;
        // The endpoints are returned exactly, so CurveLn never takes the log of 0.
        if (lambda <= 0.0)
            return 0.0;
        if (lambda >= 1.0)
            return 1.0;

        double result;
        // Below the lowest Reynolds curve the first curve is used unchanged; there is no
        // extrapolation across Reynolds.
        if (reynoldsNumber <= ChartReynolds[0])
        {
            result = CurveLn(0, lambda);
        }
        else if (reynoldsNumber >= ChartReynolds[^1])
        {
            // Beyond the last curve the holdup fades toward the no-slip line.
            var weight = ChartReynolds[^1] / reynoldsNumber;
            // The log-space blend weight is 200e3 / Re. For example, Re = 400e3 gives a weight of
            // 0.5, a result halfway in log between the last curve and ln(lambda).
            result = weight * CurveLn(ChartReynolds.Length - 1, lambda) + (1.0 - weight) * Math.Log(lambda);
        }
        else
        {
            // Here Re lies strictly between the first and last chart values, so the scan always
            // stops inside the table. For example, Re = 7500 brackets curves 5e3 and 10e3, giving
            // fraction = ln 1.5 / ln 2 ≈ 0.585.
            var lower = 0;
            while (reynoldsNumber > ChartReynolds[lower + 1]) lower++;

            var fraction = Math.Log(reynoldsNumber / ChartReynolds[lower]) /
                           Math.Log(ChartReynolds[lower + 1] / ChartReynolds[lower]);
            result = (1.0 - fraction) * CurveLn(lower, lambda) + fraction * CurveLn(lower + 1, lambda);
        }

        // Returning from log space, holdup is clamped to [lambda, 1], so it is never below the
        // no-slip fraction. Solve's bracket depends on this floor.
        return Math.Min(1.0, Math.Max(lambda, Math.Exp(result)));
    }

    /// <summary>
    /// Friction factor ratio phi = f / f_no_slip (exported for tests and audit).
    /// </summary>
    public static double FrictionFactorRatio(double noSlipLiquidFraction)
    {
        if (!double.IsFinite(noSlipLiquidFraction) ||
            noSlipLiquidFraction < 0.0 || noSlipLiquidFraction > 1.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(noSlipLiquidFraction), "No-slip liquid fraction must be between 0 and 1.");
        }

        // Returns 1 at zero liquid, which also avoids ln(0).
        if (noSlipLiquidFraction <= 0.0)
            return 1.0;

        // phi is a quartic in ln(lambda): at lambda = 1, l = 0 gives phi = 1. At lambda = 0.1, l ≈
        // -2.303, the denominator is ≈ 1.624, so phi ≈ 1 + 2.303/1.624 ≈ 2.42.
        var l = Math.Log(noSlipLiquidFraction);
        var l2 = l * l;
        var l3 = l2 * l;
        var l4 = l3 * l;

        const double d1 = 1.281;
        const double d2 = 0.478;
        const double d3 = 0.444;
        const double d4 = 0.094;
        const double d5 = 0.00843;

        return 1.0 - l / (d1 + d2 * l + d3 * l2 + d4 * l3 + d5 * l4);
    }

    /// <summary>
    /// The no-slip friction factor fk = 0.0056 + 0.5·Re^-0.32; for example, Re = 1e5 gives 0.0056 +
    /// 0.5·0.0251 ≈ 0.0182.
    /// </summary>
    private static double NoSlipFrictionFactor(double reynoldsK) =>
        0.0056 + 0.5 * Math.Pow(reynoldsK, -0.32);

    private static State Solve(
        double gasRate,
        double gasSpecificGravity,
        double liquidRate,
        double pipeDiameter,
        double gasDensity,
        double liquidDensity,
        double gasViscosity,
        double liquidViscosity)
    {
        var diameterFt = pipeDiameter / 12.0;
        var (vsl, vsg) = TwoPhaseSuperficialVelocities.Of(
            gasRate, gasSpecificGravity, liquidRate, pipeDiameter, gasDensity);
        var vm = vsl + vsg;
        var lambdaL = vsl / vm;
        var lambdaG = 1.0 - lambdaL;

        // Mixture viscosity is weighted by the no-slip fractions rather than by holdup.
        var muM = (lambdaL * liquidViscosity + lambdaG * gasViscosity) * CentipoiseToLbmPerFtS;

        // Density using holdup as if in-situ (Dukler Procedure 4.4 step 4).
        double RhoK(double YL) =>
            liquidDensity * lambdaL * lambdaL / YL + gasDensity * lambdaG * lambdaG / (1.0 - YL);

        // Density (lb/ft³) × velocity (ft/s) × diameter (ft) ÷ viscosity (lbm/(ft·s)) gives a
        // dimensionless Reynolds number.
        double Reynolds(double rhoK) => (rhoK * vm * diameterFt) / muM;

        // A single-phase flow short-circuits with holdup equal to lambda and a pure-phase density.
        // This also keeps RhoK from dividing by YL = 0 or 1 − YL = 0.
        if (lambdaL >= 1.0)
        {
            var rho = liquidDensity;
            return new State(1.0, vm, 1.0, rho, Reynolds(rho));
        }

        if (lambdaL <= 0.0)
        {
            var rho = gasDensity;
            return new State(0.0, vm, 0.0, rho, Reynolds(rho));
        }

        // holdup(YL) - YL is positive below the intersection, negative above.
        var low = lambdaL;
        // The root is bracketed in [lambdaL, 1] because the chart result is clamped to at least
        // lambda. Midpoints stay strictly inside, so RhoK stays finite. The loop runs at most 200
        // halvings, stopping earlier once the width is ≤ 1e-14.
        var high = 1.0;
        for (var i = 0; i < 200 && high - low > 1e-14; i++)
        {
            var mid = 0.5 * (low + high);
            // Each trial holdup changes RhoK, hence the Reynolds number, hence the chart holdup;
            // the residual compares that value with the trial.
            var residual = HoldupFromChart(lambdaL, Reynolds(RhoK(mid))) - mid;
            // A non-negative residual means the intersection lies at or above mid, so the lower
            // bound moves up.
            if (residual >= 0.0)
                low = mid;
            else
                high = mid;
        }

        var yl = 0.5 * (low + high);
        // RhoK and Reynolds are evaluated at the converged holdup so that PressureGradient's
        // friction term uses the same state.
        var rhoK = RhoK(yl);

        return new State(lambdaL, vm, yl, rhoK, Reynolds(rhoK));
    }

    /// <summary>
    /// Returns ln(holdup) on one Reynolds curve, linear in ln–ln between bracketing lambda points;
    /// outside the table it extends the end segment. For example, lambda = 0.0015 on curve 0
    /// interpolates between 0.3589 and 0.4377 at fraction ≈ 0.585, giving ≈ 0.403.
    /// </summary>
    private static double CurveLn(int curve, double lambda)
    {
        var x = Math.Log(lambda);
        var row = ChartHoldup[curve];

        int left;
        if (lambda <= ChartLambda[0])
            left = 0;
        else if (lambda >= ChartLambda[^1])
            left = ChartLambda.Length - 2;
        else
        {
            left = 0;
            while (lambda > ChartLambda[left + 1]) left++;
        }

        var x0 = Math.Log(ChartLambda[left]);
        var x1 = Math.Log(ChartLambda[left + 1]);
        var y0 = Math.Log(row[left]);
        var y1 = Math.Log(row[left + 1]);

        return y0 + (y1 - y0) * (x - x0) / (x1 - x0);
    }

    /// <summary>
    /// Shared with the DuklerFlowState constructor, so flow states and direct calls enforce the
    /// same rules.
    /// </summary>
    internal static void ValidateInputs(
        double gasRate,
        double gasSpecificGravity,
        double liquidRate,
        double pipeDiameter,
        double gasDensity,
        double liquidDensity,
        double gasViscosity,
        double liquidViscosity)
    {
        if (gasRate < 0.0)
            throw new ArgumentOutOfRangeException(nameof(gasRate), "Gas rate cannot be negative.");
        if (liquidRate < 0.0)
            throw new ArgumentOutOfRangeException(nameof(liquidRate), "Liquid rate cannot be negative.");
        // Rates of zero are allowed individually but not together.
        if (gasRate <= 0.0 && liquidRate <= 0.0)
            throw new ArgumentException("At least one of gas rate or liquid rate must be positive.");
        if (pipeDiameter <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(pipeDiameter), "Pipe diameter must be positive.");
        GravityBounds.Gas.Validate(gasSpecificGravity, nameof(gasSpecificGravity));
        if (gasDensity <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(gasDensity), "Gas density must be positive.");
        if (liquidDensity <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(liquidDensity), "Liquid density must be positive.");
        if (gasViscosity <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(gasViscosity), "Gas viscosity must be positive.");
        if (liquidViscosity <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(liquidViscosity), "Liquid viscosity must be positive.");
    }

    /// <summary>
    /// Carries the values Solve derives so that PressureGradient reuses them without solving again.
    /// </summary>
    private readonly record struct State(
        double LambdaL,
        double Vm,
        double Holdup,
        double RhoK,
        double ReynoldsK);
}
