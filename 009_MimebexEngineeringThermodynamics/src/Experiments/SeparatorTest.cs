using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// Calculations never modify _eos or _feed, so repeated calls on the same instance are independent.
/// </summary>
public class SeparatorTest(CubicEoS eos, Mixture feed)
{
    private readonly CubicEoS _eos = eos;
    private readonly Mixture _feed = feed;

    // Standard stock-tank oil reference conditions (60 °F, 14.7 psia)
    public const double StockTankReferenceTemperature = 288.7056; // K
    public const double StockTankReferencePressure = 101325.0;    // Pa

    /// <summary>
    /// Flash-cascades the fluid through the separation train: one GOR per
    /// stage, the total GOR and the stock-tank oil MW. Bo is NaN.
    /// </summary>
    public SeparatorTestResult Calculate(ValueTuple<double, double>[] stages) =>
        Calculate(stages, null, null);

    /// <summary>
    /// As above, and with <paramref name="reservoirTemperature"/> the
    /// formation volume factor Bo = v_res / (N_sto · v_sto_ref). The reservoir
    /// molar volume is taken at the reservoir temperature and
    /// <paramref name="saturationPressure"/>, or at the computed bubble point
    /// when no saturation pressure is given.
    /// </summary>
    public SeparatorTestResult Calculate(
        ValueTuple<double, double>[] stages,
        double reservoirTemperature,
        double? saturationPressure = null) =>
        Calculate(stages, (double?)reservoirTemperature, saturationPressure);

    private SeparatorTestResult Calculate(
        ValueTuple<double, double>[] stages,
        double? reservoirTemperature,
        double? saturationPressure)
    {
        ExperimentSchedule.RequireStages(stages);

        var comps = _feed.ComponentsArray;
        double[] z = _feed.GetMoleFractions();
        // The first stage flashes the original feed. Each later stage flashes the liquid left by
        // the stage before it.
        double fluidRemaining = 1.0; // Normalized to 1 mol of initial feed fluid

        var stageResults = new SeparatorStageResult[stages.Length];
        double sumStandardGasMoles = 0.0; // Total gas moles released over all stages

        for (int i = 0; i < stages.Length; i++)
        {
            double T = stages[i].Item1;
            double P = stages[i].Item2;

            var feed = Mixture.CreateUnchecked(comps, z);
            var eq = FlashCalculator.CalculateDefault(_eos, feed, T, P, FlashOptions.TwoPhase);

            // The stage GOR is the vapour fraction of the stage flash; gas and
            // oil moles are carried per mole of initial feed.
            double stageStandardGasMoles = fluidRemaining * eq.V;
            // Oil is carried per mole of initial feed. For example, V = 0.4 then 0.1 leaves 0.6
            // and then 0.54 mol.
            double stageStandardOilMoles = fluidRemaining * (1.0 - eq.V);

            double stageGor = eq.V;
            stageResults[i] = new SeparatorStageResult(T, P, stageGor, eq);

            sumStandardGasMoles += stageStandardGasMoles;

            // Update for next stage
            z = eq.Liquid.Mixture.GetMoleFractions();
            fluidRemaining = stageStandardOilMoles;
        }

        double stoMoles = fluidRemaining;

        // Total GOR is the cumulative gas moles across all stages per mole of
        // stock-tank oil.
        double totalGor = stoMoles > 0.0 ? sumStandardGasMoles / stoMoles : 0.0;

        // Mole-fraction-weighted MW of the stock-tank liquid, in the units of comps[i].Mw.
        double stoMw = 0.0;
        for (int i = 0; i < comps.Length; i++)
        {
            stoMw += z[i] * comps[i].Mw;
        }

        // Bo is computed only when a reservoir temperature is supplied. Otherwise it is NaN.
        double bo = reservoirTemperature is { } Tres
            ? CalculateBo(Tres, saturationPressure, z, stoMoles)
            : double.NaN;

        return new SeparatorTestResult(stageResults, totalGor, bo, stoMw);
    }

    /// <summary>
    /// Finds the first-stage separator pressure that maximises the stock-tank
    /// oil, holding every other stage at the given schedule.
    ///
    /// <para><paramref name="downstreamPressures"/> is one entry per stage
    /// after the first. Supplying it pins those stages at their values.
    /// Omitting it lets the intermediate stages interpolate in log-pressure
    /// between the first stage and the stock tank.</para>
    /// </summary>
    /// <param name="stageTemperatures">𝑇 of every stage, first to stock tank, K.</param>
    /// <param name="firstStagePressureMin">Lower edge of the search bracket, >0 Pa.</param>
    /// <param name="firstStagePressureMax">Upper edge of the search bracket, Pa.</param>
    /// <param name="downstreamPressures">𝑃 of every stage after the first, Pa. <see langword="null"/> interpolates.</param>
    public SeparatorTrainOptimum OptimizeFirstStagePressure(
        double[] stageTemperatures,
        double firstStagePressureMin,
        double firstStagePressureMax,
        double[]? downstreamPressures = null)
    {
        ArgumentNullException.ThrowIfNull(stageTemperatures);
        // Two stages are the minimum because, without downstream pressures, BuildStages pins the
        // last stage at the stock tank.
        if (stageTemperatures.Length < 2)
            throw new ArgumentException(
                "First-stage optimisation needs at least two stages (a first stage and a stock tank).",
                nameof(stageTemperatures));

        for (int i = 0; i < stageTemperatures.Length; i++)
            EosBounds.Temperature.Validate(stageTemperatures[i], nameof(stageTemperatures));

        EosBounds.Pressure.Validate(firstStagePressureMin, nameof(firstStagePressureMin));
        EosBounds.Pressure.Validate(firstStagePressureMax, nameof(firstStagePressureMax));
        // The negated comparison rejects an empty bracket (min == max) as well as a reversed one.
        if (!(firstStagePressureMin < firstStagePressureMax))
            throw new ArgumentException(
                $"First-stage pressure bracket is not ordered: {firstStagePressureMin} Pa is not below {firstStagePressureMax} Pa.",
                nameof(firstStagePressureMin));

        if (downstreamPressures is not null)
        {
            // One pressure per stage after the first, so each stage's temperature has a matching
            // pressure.
            if (downstreamPressures.Length != stageTemperatures.Length - 1)
                throw new ArgumentException(
                    $"downstreamPressures must have one entry per stage after the first " +
                    $"(expected {stageTemperatures.Length - 1}, got {downstreamPressures.Length}).",
                    nameof(downstreamPressures));

            for (int i = 0; i < downstreamPressures.Length; i++)
                EosBounds.Pressure.Validate(downstreamPressures[i], nameof(downstreamPressures));
        }

        // Coarse scan over evenly spaced first-stage pressures across the bracket.
        const int gridPoints = 21;

        // With 21 points the spacing is (max − min)/20, e.g. 1e5 Pa steps over 1e5–21e5 Pa. Each
        // point costs a full stage cascade.
        var gridPressure = new double[gridPoints];
        var gridF = new double[gridPoints];

        for (int i = 0; i < gridPoints; i++)
        {
            double t = i / (double)(gridPoints - 1);
            gridPressure[i] = firstStagePressureMin + t * (firstStagePressureMax - firstStagePressureMin);
            gridF[i] = StockTankOilAt(gridPressure[i]);
        }

        double fLo = gridF[0];
        double fHi = gridF[gridPoints - 1];
        // The strict `>` keeps best at the first of several equal maxima.
        double fMin = gridF[0];
        double fMax = gridF[0];
        int best = 0;

        for (int i = 1; i < gridPoints; i++)
        {
            if (gridF[i] < fMin) fMin = gridF[i];
            if (gridF[i] > fMax) { fMax = gridF[i]; best = i; }
        }

        var shape = Classify(gridF, fLo, fHi, fMin, fMax, best);

        // A flat curve reports the lower bracket edge.
        double optimum = shape switch
        {
            SeparatorOptimumShape.Flat => firstStagePressureMin,
            SeparatorOptimumShape.AtLowerBound => firstStagePressureMin,
            SeparatorOptimumShape.AtUpperBound => firstStagePressureMax,
            _ => RefineInterior(gridPressure, best, StockTankOilAt),
        };

        // An interior bracket can still hide a boundary plateau: the refined
        // value may tie a bracket edge without beating it. The edges get a
        // look of their own before an interior optimum is believed.
        if (shape == SeparatorOptimumShape.Interior)
        {
            // The refined point is evaluated again, so it can be compared with the two edge
            // samples.
            double plateau = StockTankOilAt(optimum);
            // If the refined value beats neither edge, the better edge wins. If the edges tie, the
            // curve is reported as flat at the lower edge.
            if (!IsClearlyBetter(plateau, fLo) && !IsClearlyBetter(plateau, fHi))
            {
                shape = AlmostEqual(fLo, fHi)
                    ? SeparatorOptimumShape.Flat
                    : fLo >= fHi ? SeparatorOptimumShape.AtLowerBound : SeparatorOptimumShape.AtUpperBound;
                optimum = shape == SeparatorOptimumShape.AtUpperBound ? firstStagePressureMax : firstStagePressureMin;
            }
            else if (!IsClearlyBetter(plateau, fLo) && fLo >= fHi)
            {
                shape = SeparatorOptimumShape.AtLowerBound;
                optimum = firstStagePressureMin;
            }
            else if (!IsClearlyBetter(plateau, fHi) && fHi >= fLo)
            {
                shape = SeparatorOptimumShape.AtUpperBound;
                optimum = firstStagePressureMax;
            }
        }

        // The train is recomputed at the chosen pressure. No reservoir temperature is passed, so
        // Bo in this result is NaN.
        var result = Calculate(BuildStages(stageTemperatures, optimum, downstreamPressures));

        return new SeparatorTrainOptimum(
            optimum,
            result.StockTankOilMoles,
            fLo,
            fHi,
            firstStagePressureMin,
            firstStagePressureMax,
            shape,
            result);

        // One stage-cascade evaluation per probed first-stage pressure.
        double StockTankOilAt(double firstStagePressure) =>
            Calculate(BuildStages(stageTemperatures, firstStagePressure, downstreamPressures)).StockTankOilMoles;
    }

    private static ValueTuple<double, double>[] BuildStages(
        double[] stageTemperatures,
        double firstStagePressure,
        double[]? downstreamPressures)
    {
        // Supplied downstream pressures are used as given. They are not checked against the
        // first-stage pressure or against each other.
        var stages = new ValueTuple<double, double>[stageTemperatures.Length];
        stages[0] = (stageTemperatures[0], firstStagePressure);

        if (downstreamPressures is not null)
        {
            for (int i = 1; i < stages.Length; i++)
                stages[i] = (stageTemperatures[i], downstreamPressures[i - 1]);
            return stages;
        }

        // ln P is linear in stage number between the first stage and the
        // stock tank: equal stage-to-stage pressure ratios.
        int last = stages.Length - 1;
        for (int i = 1; i < stages.Length; i++)
        {
            double t = (double)i / last;
            // Example with three stages and a first stage at 1e6 Pa: the middle stage gets t =
            // 0.5, giving √(1e6 · 101325) ≈ 318,316 Pa.
            double p = firstStagePressure * Math.Pow(StockTankReferencePressure / firstStagePressure, t);
            stages[i] = (stageTemperatures[i], p);
        }

        // Setting the stock tank exactly removes any rounding from Pow. With two stages, this line
        // alone fills the last stage.
        stages[last] = (stageTemperatures[last], StockTankReferencePressure);
        return stages;
    }

    private static SeparatorOptimumShape Classify(
        double[] gridF, double fLo, double fHi, double fMin, double fMax, int best)
    {
        // When nothing on the coarse grid clearly beats the lowest sample,
        // the curve is flat.
        if (!IsClearlyBetter(fMax, fMin))
            return SeparatorOptimumShape.Flat;

        // An interior claim needs some interior sample to clearly beat both
        // bracket edges; otherwise the better edge is the optimum.
        bool interiorIsLocalMin = false;
        // Only interior samples are tested. The edges themselves are fLo and fHi.
        for (int i = 1; i < gridF.Length - 1; i++)
        {
            if (IsClearlyBetter(gridF[i], fLo) && IsClearlyBetter(gridF[i], fHi))
            {
                interiorIsLocalMin = true;
                break;
            }
        }

        if (!interiorIsLocalMin)
        {
            if (AlmostEqual(fLo, fHi)) return SeparatorOptimumShape.Flat;
            return fLo >= fHi ? SeparatorOptimumShape.AtLowerBound : SeparatorOptimumShape.AtUpperBound;
        }

        if (best == 0) return SeparatorOptimumShape.AtLowerBound;
        if (best == gridF.Length - 1) return SeparatorOptimumShape.AtUpperBound;

        return SeparatorOptimumShape.Interior;
    }

    private static double RefineInterior(double[] gridP, int best, Func<double, double> objective)
    {
        // The optimum lies between the best coarse sample's neighbours;
        // golden section refines inside that window.
        int lo = Math.Max(0, best - 1);
        int hi = Math.Min(gridP.Length - 1, best + 1);

        return GoldenSectionMax(objective, gridP[lo], gridP[hi]);
    }

    private static double GoldenSectionMax(Func<double, double> f, double lo, double hi)
    {
        // Every evaluation here is a full train cascade, so the search stops
        // once the interval is below 1 Pa or after 80 iterations.
        const double gr = 0.6180339887498948;
        const double tolerancePa = 1.0;

        if (hi <= lo) return lo;

        double a = lo;
        double b = hi;
        double c = b - gr * (b - a);
        double d = a + gr * (b - a);
        double fc = f(c);
        double fd = f(d);

        for (int i = 0; i < 80 && (b - a) > tolerancePa; i++)
        {
            // On ties the left sub-interval is kept, so ties drift toward lower pressure.
            if (fc >= fd)
            {
                b = d;
                d = c;
                fd = fc;
                c = b - gr * (b - a);
                fc = f(c);
            }
            else
            {
                a = c;
                c = d;
                fc = fd;
                d = a + gr * (b - a);
                fd = f(d);
            }
        }

        // The result is the better of the two probe points, not the midpoint of the final
        // interval.
        return fc >= fd ? c : d;
    }

    /// <summary>
    /// A higher stock-tank oil only deserves to win when it is meaningfully
    /// higher: a relative floor that is zero for exactly equal curves, so a
    /// flat curve classifies as flat and a duplicated sample is not
    /// promoted to an interior optimum by its own rounding.
    /// </summary>
    private static bool IsClearlyBetter(double candidate, double baseline)
    {
        // The 1e-18 floor keeps scale positive when the baseline is zero. Example: a baseline of
        // 0.5 needs a margin above 5e-7 + 1e-14.
        double scale = Math.Max(Math.Abs(baseline), 1e-18);
        return (candidate - baseline) > 1e-6 * scale + 1e-14;
    }

    /// <summary>
    /// Two values are almost equal when neither clearly beats the other.
    /// </summary>
    private static bool AlmostEqual(double a, double b) =>
        !IsClearlyBetter(a, b) && !IsClearlyBetter(b, a);

    private double CalculateBo(
        double reservoirTemperature, double? saturationPressure, double[] stockTankZ, double stoMoles)
    {
        EosBounds.Temperature.Validate(reservoirTemperature, nameof(reservoirTemperature));

        // With no stock-tank oil, Bo is NaN. This returns before any bubble-point calculation.
        if (stoMoles <= 0.0)
            return double.NaN;

        // The reservoir volume is taken at the saturation pressure: the given
        // one, or the bubble point at reservoir temperature.
        double saturation;
        if (saturationPressure is { } Psat)
        {
            EosBounds.Pressure.Validate(Psat, nameof(saturationPressure));
            saturation = Psat;
        }
        else
        {
            // The bubble point is that of the original feed at reservoir temperature, not that of
            // any stage liquid.
            var sat = new Saturation(_eos, _feed).BubbleP(reservoirTemperature);
            if (!sat.Converged || !double.IsFinite(sat.P))
                throw new ConvergenceException(
                    $"Separator Bo needs the bubble point at {reservoirTemperature} K, and it did not converge.");
            saturation = sat.P;
        }

        // v_res is the feed's molar volume at reservoir temperature and the
        // saturation pressure.
        double vRes = _eos.MolarVolume(reservoirTemperature, saturation, _feed)[0];

        // The stock-tank oil has its own composition: it is the liquid
        // produced by the flash cascade, not the well fluid.
        var stockTankOil = Mixture.CreateUnchecked(_feed.ComponentsArray, stockTankZ);
        // The stock-tank volume is always taken at the fixed reference conditions, whatever the
        // last stage's T and P.
        double vStd = _eos.MolarVolume(StockTankReferenceTemperature, StockTankReferencePressure, stockTankOil)[0];

        // Example: vRes = 1.2e-4, N_sto = 0.54 and vStd = 2.0e-4 give 1.2e-4 / 1.08e-4 ≈ 1.11.
        return vRes / (stoMoles * vStd);
    }
}
