/*
 * Computes gross liquid rate through a choke from upstream and downstream pressure, choke size,
 * gas-liquid ratio and fluid properties. It can also invert that rate to find wellhead pressure or
 * choke diameter. The eight-argument FlowRate checks its inputs and turns the stock-tank GLR into
 * an in-situ ratio using PVT correlations. It then estimates the gas specific-heat ratio, finds
 * the critical pressure ratio, raises the actual ratio to at least that value, and evaluates the
 * rate equation. The inverse methods pass FlowRate closures to ChokeInverse solvers, and the
 * three-argument overloads fill in fixed fluid defaults with downstream at 0.7 of upstream.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PVT.Correlations;
using Mimebex.Engineering.SF.Abstractions;

namespace Mimebex.Engineering.SF.Choke.MultiPhase;

/// <summary>
/// Ashford-Pierce critical or subcritical multiphase choke correlation.
/// </summary>
public class AshfordPierceChoke : ISubcriticalChokeModel
{
    /// <summary>
    /// Leading constant of the rate equation in LiquidRateFromInSitu. It multiplies the discharge
    /// coefficient, the squared diameter, the pressure-density root and the alpha/beta term.
    /// </summary>
    private const double BernoulliCoefficient = 8074.0;
    private const double DefaultCriticalRatio = 0.55;
    private double _dischargeCoefficient = 1.0;
    /// <summary>
    /// Null until CriticalRatio is assigned; while it holds a value, ResolveCriticalRatio returns
    /// it directly instead of solving from the fluid.
    /// </summary>
    private double? _criticalRatioOverride;
    private const double DefaultDischargeCoefficient = 1.0;
    private const double DefaultApiGravity = 35.0;
    private const double DefaultGasSpecificGravity = 0.75;
    private const double DefaultWaterCut = 0.0;
    private const double DefaultTemperature = 100.0;
    /// <summary>
    /// Downstream-to-upstream ratio used by the three-argument FlowRate and ChokeDiameter, so 1000
    /// psi upstream is paired with 700 psi downstream.
    /// </summary>
    private const double DefaultDownstreamRatio = 0.70;

    /// <summary>
    /// Critical downstream/upstream pressure ratio.
    /// </summary>
    public double CriticalRatio
    {
        // When unset this reports 0.55, but the flow methods do not read this getter; without an
        // override they solve the ratio from the fluid in ResolveCriticalRatio.
        get => _criticalRatioOverride ?? DefaultCriticalRatio;
        // Any assigned value becomes the override used by FlowRate, IsCriticalFlow and
        // CriticalPressureRatio. A value at or above 1 makes the clamped ratio in FlowRate fail
        // the range check in LiquidRateFromInSitu.
        set => _criticalRatioOverride = value;
    }

    /// <summary>
    /// Nozzle discharge coefficient. Default is 1.0.
    /// </summary>
    public double DischargeCoefficient
    {
        get => _dischargeCoefficient;
        set
        {
            // Validation runs before assignment, so the field changes only if the check returns
            // normally.
            DischargeCoefficientBounds.Any.Validate(value);
            _dischargeCoefficient = value;
        }
    }

    /// <summary>
    /// Correlation name.
    /// </summary>
    public string Name => "Ashford-Pierce";

    /// <summary>
    /// Selects critical or subcritical flow.
    /// </summary>
    public ChokeFlowRegime FlowRegime => ChokeFlowRegime.Subcritical;
    /// <inheritdoc />
    public double FlowRate(double wellheadPressure, double chokeDiameter, double gasLiquidRatio) =>
        FlowRate(wellheadPressure, wellheadPressure * DefaultDownstreamRatio, chokeDiameter, gasLiquidRatio,
            DefaultApiGravity, DefaultGasSpecificGravity, DefaultWaterCut, DefaultTemperature);

    /// <summary>
    /// Calculates gross liquid flow rate in bbl/day.
    /// </summary>
    public double FlowRate(
        double upstreamPressure,
        double downstreamPressure,
        double chokeDiameter,
        double gasLiquidRatio,
        double oilApiGravity,
        double gasSpecificGravity,
        double waterCut,
        double upstreamTemperature)
    {
        // Pressures, diameter and GLR are checked here, and fluid properties by ChokeInverse,
        // before any PVT correlation runs.
        ValidateInputs(upstreamPressure, downstreamPressure, chokeDiameter, gasLiquidRatio);
        ChokeInverse.ValidateFluids(oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature);

        // R1 is free gas volume per in-situ liquid volume at upstream conditions, which is the
        // form both the rate equation and the critical-ratio equation take.
        var r1 = InSituGasLiquidRatio(
            gasLiquidRatio,
            oilApiGravity,
            gasSpecificGravity,
            upstreamPressure,
            upstreamTemperature,
            waterCut);
        var k = SpecificHeatRatio(gasSpecificGravity);
        // Unless an override is set, this solves again from the same fluid inputs, so r1 and k are
        // recomputed inside that call.
        double criticalRatio = ResolveCriticalRatio(gasLiquidRatio, oilApiGravity, gasSpecificGravity,
            upstreamPressure, upstreamTemperature, waterCut);
        // Below the critical ratio the flow is choked. With 1000 psi upstream, 400 psi downstream
        // and a critical ratio of 0.546, y is raised from 0.4 to 0.546, so lowering downstream
        // pressure further no longer changes the rate.
        var y = downstreamPressure / upstreamPressure;
        if (y < criticalRatio)
            y = criticalRatio;
        // Density enters the rate as the square root of upstream pressure over density, so denser
        // liquid lowers the rate.
        var liquidDensity = MixtureLiquidDensity(oilApiGravity, waterCut);
        return LiquidRateFromInSitu(
            upstreamPressure,
            y,
            chokeDiameter,
            r1,
            k,
            liquidDensity,
            DischargeCoefficient);
    }

    /// <summary>
    /// Solves wellhead pressure from liquid flow rate in bbl/day.
    /// </summary>
    public double WellheadPressure(double liquidRate, double chokeDiameter, double gasLiquidRatio)
    {
        // Uses the three-argument FlowRate, so each trial pressure gets a downstream pressure of
        // 0.7 times itself and the default fluid, with the search bounded below by the wellhead
        // minimum.
        ChokeInverse.ValidateLiquidRate(liquidRate);
        return ChokeInverse.SolveWellheadPressure(
            pressure => FlowRate(pressure, chokeDiameter, gasLiquidRatio),
            liquidRate,
            PressureBounds.Wellhead.Min);
    }

    /// <summary>
    /// Solves wellhead pressure from liquid flow rate in bbl/day.
    /// </summary>
    public double WellheadPressure(
        double liquidRate,
        double downstreamPressure,
        double chokeDiameter,
        double gasLiquidRatio,
        double oilApiGravity,
        double gasSpecificGravity,
        double waterCut,
        double upstreamTemperature)
    {
        // The upstream pressure is what gets solved, so the largest wellhead bound is passed in
        // its place. This still rejects a downstream pressure at or above that bound, as well as a
        // bad diameter or GLR.
        ValidateInputs(PressureBounds.Wellhead.Max, downstreamPressure, chokeDiameter, gasLiquidRatio);
        ChokeInverse.ValidateLiquidRate(liquidRate);
        ChokeInverse.ValidateFluids(oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature);

        // Each trial upstream pressure is evaluated against the fixed downstream pressure; the
        // lower search bound comes from ChokeInverse.LowestUpstreamPressure for that downstream
        // value.
        return ChokeInverse.SolveWellheadPressure(
            pressure => FlowRate(
                pressure,
                downstreamPressure,
                chokeDiameter,
                gasLiquidRatio,
                oilApiGravity,
                gasSpecificGravity,
                waterCut,
                upstreamTemperature),
            liquidRate,
            ChokeInverse.LowestUpstreamPressure(downstreamPressure));
    }

    /// <summary>
    /// Solves effective diameter from liquid flow rate in bbl/day.
    /// </summary>
    public double ChokeDiameter(double wellheadPressure, double liquidRate, double gasLiquidRatio) =>
        ChokeDiameter(wellheadPressure, wellheadPressure * DefaultDownstreamRatio, liquidRate, gasLiquidRatio,
            DefaultApiGravity, DefaultGasSpecificGravity, DefaultWaterCut, DefaultTemperature);

    /// <summary>
    /// Solves effective diameter from liquid flow rate in bbl/day.
    /// </summary>
    public double ChokeDiameter(
        double upstreamPressure,
        double downstreamPressure,
        double liquidRate,
        double gasLiquidRatio,
        double oilApiGravity,
        double gasSpecificGravity,
        double waterCut,
        double upstreamTemperature)
    {
        // The diameter argument is the lower length bound because the diameter is what gets
        // solved; this call checks the pressures and GLR before the search.
        ValidateInputs(upstreamPressure, downstreamPressure, LengthBounds.ChokeDiameter.Min, gasLiquidRatio);
        ChokeInverse.ValidateLiquidRate(liquidRate);
        ChokeInverse.ValidateFluids(oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature);

        // Each trial diameter runs the full FlowRate, including the critical-ratio solve, with all
        // other inputs held fixed.
        return ChokeInverse.SolveDiameter(
            diameter => FlowRate(
                upstreamPressure,
                downstreamPressure,
                diameter,
                gasLiquidRatio,
                oilApiGravity,
                gasSpecificGravity,
                waterCut,
                upstreamTemperature),
            liquidRate);
    }

    /// <summary>
    /// Returns true when downstream pressure is at or below critical pressure.
    /// </summary>
    public bool IsCriticalFlow(
        double upstreamPressure,
        double downstreamPressure,
        double gasLiquidRatio,
        double oilApiGravity,
        double gasSpecificGravity,
        double upstreamTemperature,
        double waterCut = 0.0)
    {
        // Uses the override when one is set, otherwise the solved ratio; a ratio exactly equal to
        // it counts as critical.
        var cr = CriticalPressureRatio(
            gasLiquidRatio,
            oilApiGravity,
            gasSpecificGravity,
            upstreamPressure,
            upstreamTemperature,
            waterCut);
        return downstreamPressure / upstreamPressure <= cr;
    }

    /// <summary>
    /// Solves the critical downstream-to-upstream pressure ratio (Q_L at R1 scf/bbl).
    /// </summary>
    public double CriticalPressureRatio(
        double gasLiquidRatio,
        double oilApiGravity,
        double gasSpecificGravity,
        double upstreamPressure,
        double upstreamTemperature,
        double waterCut = 0.0) =>
        ResolveCriticalRatio(
            gasLiquidRatio,
            oilApiGravity,
            gasSpecificGravity,
            upstreamPressure,
            upstreamTemperature,
            waterCut);

    private double ResolveCriticalRatio(
        double gasLiquidRatio,
        double oilApiGravity,
        double gasSpecificGravity,
        double upstreamPressure,
        double upstreamTemperature,
        double waterCut)
    {
        // An override returns before any validation, so fluid inputs, GLR and pressure go
        // unchecked on that path.
        if (_criticalRatioOverride is { } manualRatio)
            return manualRatio;

        ChokeInverse.ValidateFluids(oilApiGravity, gasSpecificGravity, waterCut, upstreamTemperature);
        if (gasLiquidRatio <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(gasLiquidRatio), "Gas-liquid ratio must be positive.");
        if (upstreamPressure <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(upstreamPressure), "Upstream pressure must be positive.");

        // This repeats the FlowRate computation so that CriticalPressureRatio and IsCriticalFlow
        // can work on their own.
        var r1 = InSituGasLiquidRatio(
            gasLiquidRatio,
            oilApiGravity,
            gasSpecificGravity,
            upstreamPressure,
            upstreamTemperature,
            waterCut);
        var k = SpecificHeatRatio(gasSpecificGravity);
        return SolveCriticalRatio(r1, k);
    }

    /// <summary>
    /// Standard Ashford-Pierce in-situ gas-liquid ratio, Vgui/Vluo (scf/bbl).
    /// </summary>
    private static double InSituGasLiquidRatio(
        double glrScfPerStb,
        double oilApiGravity,
        double gasSpecificGravity,
        double upstreamPressure,
        double upstreamTemperature,
        double waterCut)
    {
        var p = Pressure.FromPsi(upstreamPressure);
        var tF = Temperature.FromDegF(upstreamTemperature);
        // Bg needs absolute temperature, so the °F input is shifted by 459.67 to Rankine; 100 °F
        // becomes 559.67 °R.
        var tR = Temperature.FromDegR(upstreamTemperature + 459.67);
        var api = ApiGravity.From(oilApiGravity);
        var gg = GasSpecificGravity.From(gasSpecificGravity);

        // Solution gas and the oil volume factor come from Standing correlations and the water
        // factor from McCain, all at upstream pressure and temperature.
        var rs = SolutionGasOilRelation.ByStanding1981(gg, api, p, tF);
        var bo = OilVolumeFactor.SaturatedByStanding1947(gg, api, rs, tF);
        var bw = WaterVolumeFactor.ByMcCain(p, tF);
        // Water-cut-weighted reservoir barrels per stock-tank barrel of liquid: a water cut of
        // 0.3, Bo of 1.2 and Bw of 1.02 give 0.7·1.2 + 0.3·1.02 = 1.146. A non-positive result is
        // replaced by 1 so the division below stays finite.
        var liquidFactor = (1.0 - waterCut) * bo.BblPerStb + waterCut * bw.BblPerStb;
        if (liquidFactor <= 0.0)
            liquidFactor = 1.0;

        var bg = GasVolumeFactor.Bg2(p, tR, gg);
        // Dividing by 5.614583 cubic feet per barrel expresses the gas volume factor in reservoir
        // barrels per standard cubic foot.
        var bgBblPerScf = bg.RcfPerScf / 5.614583;
        // Gives free gas volume per in-situ liquid volume. The gas still in solution (Rs per
        // stock-tank barrel of oil) is taken off the GLR, and a GLR below it leaves no free gas.
        // Example: GLR 500, Rs 100, no water, Bg 0.005 ft³/scf and a factor of 1.146 give
        // 400·0.000891/1.146 ≈ 0.31.
        return Math.Max(glrScfPerStb - rs.ScfPerStb * (1.0 - waterCut), 0.0) * bgBblPerScf / liquidFactor;
    }

    /// <summary>
    /// Original Ashford-Pierce specific-heat ratio approximation.
    /// </summary>
    private static double SpecificHeatRatio(double gasSpecificGravity) =>
        Math.Clamp(1.32 - 0.16 * (gasSpecificGravity - DefaultCriticalRatio), 1.15, 1.40);

    /// <summary>
    /// Core Ashford-Pierce equation with explicit in-situ gas-liquid ratio.
    /// </summary>
    public static double LiquidRateFromInSitu(
        double upstreamPressure,
        double pressureRatio,
        double chokeDiameter,
        double inSituGasLiquidRatio,
        double specificHeatRatio,
        double liquidDensity,
        double dischargeCoefficient = 1.0)
    {
        // These checks match the equation's domain. Keeping y strictly between 0 and 1 keeps the
        // powers of y finite and alpha positive, k above 1 keeps the exponent (k-1)/k positive,
        // and R1 may be zero for gas-free liquid.
        if (upstreamPressure <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(upstreamPressure), "Upstream pressure must be positive.");
        if (pressureRatio <= 0.0 || pressureRatio >= 1.0)
            throw new ArgumentOutOfRangeException(nameof(pressureRatio), "Pressure ratio must be between 0 and 1.");
        if (chokeDiameter <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be positive.");
        if (inSituGasLiquidRatio < 0.0)
            throw new ArgumentOutOfRangeException(nameof(inSituGasLiquidRatio), "In-situ gas-liquid ratio cannot be negative.");
        if (specificHeatRatio <= 1.0)
            throw new ArgumentOutOfRangeException(nameof(specificHeatRatio), "Specific-heat ratio must be greater than 1.");
        if (liquidDensity <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(liquidDensity), "Liquid density must be positive.");
        DischargeCoefficientBounds.Any.Validate(dischargeCoefficient);

        // With R1 = 0, y = 0.7, a 0.25 in choke, 1000 psi, a density of 53.03 lb/ft³ and Cd = 1,
        // alpha is 0.3 and beta is 1. The rate is then 8074·0.0625·√(1000/53.03)·√0.3 ≈ 1200
        // bbl/day.
        var (alpha, beta) = AlphaBeta(pressureRatio, inSituGasLiquidRatio, specificHeatRatio);
        // Returns zero flow instead of taking the square root of a non-positive alpha or dividing
        // by a non-positive beta.
        if (alpha <= 0.0 || beta <= 0.0)
            return 0.0;

        return BernoulliCoefficient * dischargeCoefficient * chokeDiameter * chokeDiameter
            * Math.Sqrt(upstreamPressure / liquidDensity) * Math.Sqrt(alpha) / beta;
    }

    /// <summary>
    /// Standard Ashford-Pierce critical-flow root from the in-situ gas-liquid ratio.
    /// </summary>
    public static double CriticalPressureRatioFromInSitu(double inSituGasLiquidRatio, double specificHeatRatio)
    {
        // Unlike LiquidRateFromInSitu, this rejects R1 = 0, and it ignores any instance override
        // because it is static.
        if (inSituGasLiquidRatio <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(inSituGasLiquidRatio), "In-situ gas-liquid ratio must be positive.");
        if (specificHeatRatio <= 1.0)
            throw new ArgumentOutOfRangeException(nameof(specificHeatRatio), "Specific-heat ratio must be greater than 1.");

        return SolveCriticalRatio(inSituGasLiquidRatio, specificHeatRatio);
    }

    private static double SolveCriticalRatio(double r1, double k)
    {
        // The gas-only choking ratio; for k = 1.3 it is (2/2.3)^(1.3/0.3) ≈ 0.546. It is the
        // answer for high R1, part of the fallback, and the basis of the top of the search window.
        var accelerationCritical = Math.Pow(2.0 / (k + 1.0), k / (k - 1.0));
        // Very high GLR chokes flow at or near the acceleration critical ratio.
        if (r1 >= 50.0)
            return accelerationCritical;

        // expMinus - 1 equals -1/k, which gives the y^(-1/k) term of the condition below.
        var expMinus = (k - 1.0) / k;
        var expPlus = (k + 1.0) / k;

        double Residual(double y)
        {
            // Outside the open interval the powers and the condition have no meaning; returning
            // NaN makes the scan skip that point.
            if (y <= 0.0 || y >= 1.0)
                return double.NaN;
            var (alpha, beta) = AlphaBeta(y, r1, k);
            // Ashford-Pierce critical condition:
            // (R1 y^(-1/k) + 1) beta - 2 alpha R1/k y^-((k+1)/k) = 0
            return (r1 * Math.Pow(y, expMinus - 1.0) + 1.0) * beta
                   - 2.0 * alpha * (r1 / k) * Math.Pow(y, -expPlus);
        }

        // The window runs from 0.01 to 0.08 above the gas-only ratio, capped at 0.9; for k = 1.3
        // that is 0.01 to about 0.626.
        var upper = Math.Min(0.9, accelerationCritical + 0.08);
        var lower = 0.01;

        var prevY = lower;
        var prevF = Residual(prevY);
        var bracketed = false;

        // Scans 80 equal steps, about 0.0077 wide for k = 1.3. It keeps the first adjacent pair of
        // finite residuals whose signs differ or touch zero, and that pair becomes the bisection
        // bracket.
        for (var i = 1; i <= 80; i++)
        {
            var y = lower + (upper - lower) * i / 80.0;
            var f = Residual(y);

            if (double.IsFinite(prevF) && double.IsFinite(f) && prevF * f <= 0.0)
            {
                lower = prevY;
                upper = y;
                bracketed = true;
                break;
            }

            prevY = y;
            prevF = f;
        }

        // With no sign change the code falls back. An R1 of 10 or less gets the gas-only ratio
        // capped at 0.35, and a larger R1 gets the gas-only ratio itself.
        if (!bracketed)
            return r1 <= 10.0 ? Math.Min(accelerationCritical, 0.35) : accelerationCritical;

        // fa always holds the residual at the current lower end, so the sign test picks the half
        // that holds the root without evaluating lower again.
        var fa = Residual(lower);
        for (var iter = 0; iter < 40; iter++)
        {
            var mid = 0.5 * (lower + upper);
            var fm = Residual(mid);

            // Stops on a non-finite residual, a residual under 1e-8 or an interval under 1e-10. A
            // 0.0077 bracket drops below 1e-10 after about 27 halvings, so the width test ends the
            // loop before the 40-iteration limit.
            if (!double.IsFinite(fm) || Math.Abs(fm) < 1e-8 || upper - lower < 1e-10)
                return mid;

            if (fa * fm <= 0.0)
            {
                upper = mid;
            }
            else
            {
                lower = mid;
                fa = fm;
            }
        }

        // Reached only when none of the stop tests fired in 40 iterations.
        return 0.5 * (lower + upper);
    }

    // Shared R1-dependent factors from the subcritical Ashford-Pierce equation:
    // alpha = R1 k/(k-1) * (1 - y^((k-1)/k)) + (1 - y)
    // beta = 1 + R1 * y^(-1/k)
    private static (double Alpha, double Beta) AlphaBeta(double y, double r1, double k)
    {
        var expMinus = (k - 1.0) / k;
        // r1 / expMinus equals R1·k/(k-1). For R1 = 0.31, k = 1.3 and y = 0.6, alpha ≈ 1.343·(1 -
        // 0.889) + 0.4 ≈ 0.549 and beta ≈ 1 + 0.31·1.481 ≈ 1.459.
        var alpha = r1 / expMinus * (1.0 - Math.Pow(y, expMinus)) + (1.0 - y);
        var beta = 1.0 + r1 * Math.Pow(y, -1.0 / k);
        return (alpha, beta);
    }

    /// <summary>
    /// Approximate in-situ mixture liquid density in lb/ft^3.
    /// </summary>
    private static double MixtureLiquidDensity(double oilApiGravity, double waterCut)
    {
        // API 35 gives an oil specific gravity of 141.5/166.5 ≈ 0.850, or 53.0 lb/ft³ with no
        // water; a water cut of 0.5 gives 62.4·(0.425 + 0.5) ≈ 57.7 lb/ft³.
        var oilSg = 141.5 / (oilApiGravity + 131.5);
        return 62.4 * ((1.0 - waterCut) * oilSg + waterCut);
    }

    private static void ValidateInputs(
        double upstreamPressure,
        double downstreamPressure,
        double chokeDiameter,
        double gasLiquidRatio)
    {
        // Downstream pressure may be zero but must stay below upstream, which keeps y in [0, 1)
        // before clamping; a zero downstream is then raised to the critical ratio.
        if (upstreamPressure <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(upstreamPressure), "Upstream pressure must be positive.");
        if (downstreamPressure < 0.0)
            throw new ArgumentOutOfRangeException(nameof(downstreamPressure), "Downstream pressure cannot be negative.");
        if (downstreamPressure >= upstreamPressure)
            throw new ArgumentOutOfRangeException(nameof(downstreamPressure), "Downstream pressure must be less than upstream pressure.");
        if (chokeDiameter <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(chokeDiameter), "Choke diameter must be positive.");
        if (gasLiquidRatio <= 0.0)
            throw new ArgumentOutOfRangeException(nameof(gasLiquidRatio), "Gas-liquid ratio must be positive.");
    }
    /// <summary>
    /// Calculates liquid flow rate using Ashford-Pierce (10).
    /// </summary>
    public static double Rate(
        double upstreamPressure,
        double downstreamPressure,
        double chokeDiameter,
        double gasLiquidRatio,
        double oilApiGravity = DefaultApiGravity,
        double gasSpecificGravity = DefaultGasSpecificGravity,
        double waterCut = DefaultWaterCut,
        double upstreamTemperature = DefaultTemperature) =>
        new AshfordPierceChoke().FlowRate(
            upstreamPressure,
            downstreamPressure,
            chokeDiameter,
            gasLiquidRatio,
            oilApiGravity,
            gasSpecificGravity,
            waterCut,
            upstreamTemperature);

    /// <summary>
    /// Calculates flow rate using P2/P1 instead of downstream pressure.
    /// </summary>
    public static double RateWithPressureRatio(
        double upstreamPressure,
        double pressureRatio,
        double chokeDiameter,
        double gasLiquidRatio)
    {
        // A ratio of 1 or more puts downstream at or above upstream, which ValidateInputs rejects.
        // Because Rate builds a new instance, the default fluid, a Cd of 1 and no override apply.
        var downstreamPressure = upstreamPressure * pressureRatio;
        return Rate(upstreamPressure, downstreamPressure, chokeDiameter, gasLiquidRatio);
    }
}
