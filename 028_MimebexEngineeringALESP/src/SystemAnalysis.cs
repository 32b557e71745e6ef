/*
 * Builds well inflow and system-head curves and matches them against a pump curve.
 * GenerateSystemCurve turns a straight-line inflow into an intake pressure at each rate, adds
 * tubing friction from CalculateFrictionHead and passes both to TotalDynamicHead.Calculate.
 * FindOperatingPoint then fits splines to that curve and to the pump's total head and scans their
 * shared rate range for the closest meeting. GenerateIprCurve and AbsoluteOpenFlow give an inflow
 * that bends below the bubble point, and DesignCheck sizes stages and horsepower for one rate. The
 * class has no fields, so no state is kept between calls.
 */
using MathNet.Numerics.Interpolation;

namespace Mimebex.Engineering.AL.ESP;

public static class SystemAnalysis
{
    /// <summary>
    /// Returns one head per entry of flowRates, index for index, so the result pairs with flowRates
    /// as the system curve FindOperatingPoint expects.
    /// </summary>
    public static double[] GenerateSystemCurve(
        double[] flowRates,
        double pumpTvd,
        double wellheadPressure,
        double reservoirPressure,
        double productivityIndex,
        double tubingId,
        double tubingLength,
        double specificGravity,
        double formationVolumeFactor = 1.0)
    {
        // Checked before the loop, so a bad factor throws even when flowRates is empty.
        if (formationVolumeFactor <= 0)
        {
            throw new ArgumentException(
                "Formation volume factor must be greater than zero.",
                nameof(formationVolumeFactor));
        }
        var totalDynamicHeads = new double[flowRates.Length];

        for (var i = 0; i < flowRates.Length; i++)
        {
            var flowRate = flowRates[i];
            // Straight-line inflow: with reservoirPressure 2000 and productivityIndex 1, a rate of
            // 1500 gives 500, and the flowing pressure itself serves as the intake pressure.
            var pwfDetail = reservoirPressure - (flowRate / productivityIndex);
            // Floors the intake at 50, so a rate of 1990 in the example above, which would leave
            // 10, is treated as 50.
            var pipFlowing = Math.Max(50.0, pwfDetail);
            // Friction uses the rate scaled by the formation volume factor, while the inflow above
            // uses the unscaled rate.
            var hf = CalculateFrictionHead(flowRate * formationVolumeFactor, tubingId, tubingLength, specificGravity);
            totalDynamicHeads[i] = TotalDynamicHead.Calculate(pumpTvd, wellheadPressure, pipFlowing, hf, specificGravity);
        }

        return totalDynamicHeads;
    }

    /// <summary>
    /// Friction head of <paramref name="flowRate" /> through the tubing,
    /// 0.002083 · L · (100/C)^1.85 · Q^1.85 / d^4.8655.
    /// </summary>
    public static double CalculateFrictionHead(double flowRate, double tubingId, double tubingLength, double specificGravity)
    {
        // Zero or negative flow gives no friction; this also keeps Math.Pow off a negative base,
        // which would return NaN for the 1.85 exponent.
        if (flowRate <= 0)
        {
            return 0.0;
        }

        var qGpm = Viscosity.BblPerDayToGpm(flowRate);
        // Fixed roughness coefficient of 120, so the (100/c)^1.85 factor is about 0.714 for every
        // call.
        const double c = 120;
        return 0.002083 * tubingLength * Math.Pow(100.0 / c, 1.85) * Math.Pow(qGpm, 1.85) / Math.Pow(tubingId, 4.8655);
    }

    /// <summary>
    /// Returns null when the two curves share no rate range or never come within 50 head units of
    /// each other.
    /// </summary>
    public static OperatingPoint? FindOperatingPoint(
        double[] pumpFlowRates,
        double[] pumpHeadsPerStage,
        int numberOfStages,
        double[] systemFlowRates,
        double[] systemHeads)
    {
        // Scales the per-stage pump heads to the whole string so they compare directly with the
        // system heads.
        var pumpTotalHeads = pumpHeadsPerStage.Select(h => h * numberOfStages).ToArray();
        var pumpCurve = CubicSpline.InterpolateNatural(pumpFlowRates, pumpTotalHeads);
        var sysCurve = CubicSpline.InterpolateNatural(systemFlowRates, systemHeads);
        // Searches only where both curves have data, which keeps either spline from extrapolating.
        var minFlow = Math.Max(pumpFlowRates.Min(), systemFlowRates.Min());
        var maxFlow = Math.Min(pumpFlowRates.Max(), systemFlowRates.Max());
        if (minFlow >= maxFlow)
        {
            return null;
        }

        // 1000 intervals give 1001 samples, both ends included; a shared range of 200 to 1200 is
        // sampled every 1 unit of rate.
        const int steps = 1000;
        var stepSize = (maxFlow - minFlow) / steps;

        double? bestFlow = null;
        double minDiff = double.MaxValue;

        for (var s = 0; s <= steps; s++)
        {
            var q = minFlow + s * stepSize;
            var pumpHead = pumpCurve.Interpolate(q);
            var systemHead = sysCurve.Interpolate(q);
            var diff = Math.Abs(pumpHead - systemHead);

            // Strict less-than keeps the first sample on a tie, so the lowest rate wins among
            // equal gaps.
            if (diff < minDiff)
            {
                minDiff = diff;
                bestFlow = q;
            }
        }

        // A closest gap of 50 or more counts as no intersection.
        if (bestFlow.HasValue && minDiff < 50.0)
        {
            var finalFlow = bestFlow.Value;
            // The reported head comes from the pump curve, not the system curve.
            var finalHead = pumpCurve.Interpolate(finalFlow);
            return new OperatingPoint
            {
                FlowRate = finalFlow,
                Head = finalHead,
                NumberOfStages = numberOfStages
            };
        }

        return null;
    }

/// <summary>
/// Returns one rate per entry of pwfValues: linear at or above the bubble point, curved below it,
/// and zero for negative pressures.
/// </summary>
public static double[] GenerateIprCurve(double[] pwfValues, double reservoirPressure, double productivityIndex, double bubblePointPressure)
    {
        var qFlow = new double[pwfValues.Length];

        // qMax is the rate at the bubble point and qAbs the rate at zero flowing pressure; with
        // productivityIndex 2, reservoirPressure 3000 and bubble point 1800, qMax is 2400 and qAbs
        // is 2400 + 3600/1.8 = 4400.
        var qMax = productivityIndex * (reservoirPressure - bubblePointPressure);
        var qAbs = qMax + (productivityIndex * bubblePointPressure / 1.8);

        for (var i = 0; i < pwfValues.Length; i++)
        {
            var pwf = pwfValues[i];

            if (pwf < 0)
            {
                qFlow[i] = 0;
            }
            else if (pwf >= bubblePointPressure)
            {
                qFlow[i] = productivityIndex * (reservoirPressure - pwf);
            }
            else
            {
                var ratio = pwf / bubblePointPressure;
                // The weight runs from 0 at the bubble point (ratio 1) to 1 at zero pressure, so
                // the curve joins the linear branch at qMax and ends at qAbs; at half the bubble
                // point it is 1 − 0.1 − 0.2 = 0.7.
                var wfr = 1.0 - (0.2 * ratio) - (0.8 * Math.Pow(ratio, 2));
                qFlow[i] = qMax + ((qAbs - qMax) * wfr);
            }
        }

        return qFlow;
    }

    /// <summary>
    /// Rate at zero flowing pressure; for the example above it returns 4400, the same value
    /// GenerateIprCurve gives at a flowing pressure of zero.
    /// </summary>
    public static double AbsoluteOpenFlow(double reservoirPressure, double productivityIndex, double bubblePointPressure)
    {
        // When the reservoir is at or below the bubble point, there is no linear part and the
        // whole pressure goes through the curved term.
        if (reservoirPressure <= bubblePointPressure)
        {
            return productivityIndex * reservoirPressure / 1.8;
        }

        var qMax = productivityIndex * (reservoirPressure - bubblePointPressure);
        var qAbs = qMax + (productivityIndex * bubblePointPressure / 1.8);
        return qAbs;
    }

/// <summary>
/// Sizes one design rate: inflow gives the flowing pressure, that feeds total dynamic head, and the
/// head drives stage count and horsepower.
/// </summary>
public static EspDesignSummary DesignCheck(
        double designRate,
        double pumpTvd,
        double wellheadPressure,
        double reservoirPressure,
        double productivityIndex,
        double specificGravity,
        double headPerStage,
        double pumpEfficiency,
        double formationVolumeFactor = 1.0)
    {
        if (formationVolumeFactor <= 0)
        {
            throw new ArgumentException(
                "Formation volume factor must be greater than zero.",
                nameof(formationVolumeFactor));
        }
        // Uses the unscaled rate, while friction and horsepower below use the rate scaled by the
        // formation volume factor.
        var flowingBhp = reservoirPressure - (designRate / productivityIndex);
        var actualRate = designRate * formationVolumeFactor;
var pip = flowingBhp;
// Friction is taken as 0.001 per unit of scaled rate, so 1000 at a factor of 1.2 gives 1.2.
var friction = actualRate * 0.001;
var totalDynamicHead = TotalDynamicHead.Calculate(pumpTvd, wellheadPressure, pip, friction, specificGravity);

        double stagesExact;
        int stagesRequired;

        // A negative head only zeroes the stage counts; the horsepower lines below still run with
        // that negative head.
        if (totalDynamicHead < 0)
        {
            stagesExact = 0.0;
            stagesRequired = 0; // flows to surface
        }
        else
        {
            stagesExact = Pump.StagesExact(totalDynamicHead, headPerStage);
            stagesRequired = Pump.StagesRequired(totalDynamicHead, headPerStage);
        }

        var hydraulicHp = Pump.HydraulicHorsepower(actualRate, totalDynamicHead, specificGravity);
        var brakeHp = Pump.BrakeHorsepower(hydraulicHp, pumpEfficiency);
        // Applies a 1.10 factor over brake horsepower when sizing the motor.
        var motorHpRequired = Motor.RequiredHorsepower(brakeHp, 1.10);

        return new EspDesignSummary
        {
            DesignRate = designRate,
            FlowingBhp = flowingBhp,
            PumpIntakePressure = pip,
            TotalDynamicHead = totalDynamicHead,
            StagesExact = stagesExact,
            StagesRequired = stagesRequired,
            HydraulicHorsepower = hydraulicHp,
            BrakeHorsepower = brakeHp,
            MotorHorsepowerRequired = motorHpRequired,
            PumpEfficiency = pumpEfficiency
        };
    }

    /// <summary>
    /// Drawdown — how far the flowing pressure sits below the static
    /// level at the given rate — from the straight-line inflow model:
    /// <code>s = q / J</code>
    /// The drawdown is the drive behind the inflow: the larger it is,
    /// the more the reservoir produces for the same productivity, at
    /// the price of a lower flowing level.
    /// </summary>
    public static double Drawdown(double flowRate, double productivityIndex)
    {
        // Zero or negative productivity throws rather than dividing; a negative flowRate is not
        // checked and gives a negative drawdown.
        if (productivityIndex <= 0.0)
        {
            throw new ArgumentException("Productivity index must be greater than zero.", nameof(productivityIndex));
        }

        // For example, 500 at a productivity of 2.5 gives 200.
        return flowRate / productivityIndex;
    }

    /// <summary>
    /// Submergence — the height of the fluid standing above the
    /// pump — from the pump intake pressure:
    /// <code>h = P_pump · 2.31 / G (psi, ft)</code>
    /// </summary>
    public static double Submergence(double pumpIntakePressure, double specificGravity)
    {
        // No guard on specificGravity here; any check is left to Head.FromPressure.
        return Head.FromPressure(pumpIntakePressure, specificGravity);
    }

    /// <summary>
    /// Minimum pump depth from the submergence requirement:
    /// <code>D_p = D_m − (P_wf − P_rs) · 2.31 / G (psi, ft)</code>
    /// The pump is set deep enough that the flowing head above it
    /// leaves the required suction pressure.
    /// </summary>
    public static double MinimumPumpDepth(
        double reservoirDepth,
        double flowingBottomholePressure,
        double requiredSuctionPressure,
        double specificGravity)
    {
        if (reservoirDepth <= 0.0)
        {
            throw new ArgumentException("Reservoir depth must be greater than zero.", nameof(reservoirDepth));
        }

        // Equal pressures throw too, so the excess head computed below is always positive.
        if (flowingBottomholePressure <= requiredSuctionPressure)
        {
            throw new ArgumentException(
                "Flowing bottom-hole pressure must exceed the required suction pressure.", nameof(flowingBottomholePressure));
        }

        // With the 2.31/G factor in the summary and G = 1, a flowing pressure of 1500 against a
        // required 200 leaves 1300, or 3003 ft of head.
        var headAboveDatum = Head.FromPressure(flowingBottomholePressure - requiredSuctionPressure, specificGravity);
        // Clamped at zero, so a head above the reservoir depth yields a pump at surface rather
        // than a negative depth; with 8000 ft and the 3003 ft above, it returns 4997.
        return Math.Max(0.0, reservoirDepth - headAboveDatum);
    }

    /// <summary>
    /// Suction pressure reached by fluid of <paramref name="specificGravity" />
    /// at <paramref name="pumpDepth" />, from the submergence equation
    /// run the other way:
    /// <code>P_pump = P_wf − (D_m − D_p) · G / 2.31 (psi, ft)</code>
    /// </summary>
    public static double PumpSuctionPressure(
        double reservoirDepth,
        double flowingBottomholePressure,
        double pumpDepth,
        double specificGravity)
    {
        if (reservoirDepth <= 0.0)
        {
            throw new ArgumentException("Reservoir depth must be greater than zero.", nameof(reservoirDepth));
        }

        if (pumpDepth <= 0.0)
        {
            throw new ArgumentException("Pump depth must be greater than zero.", nameof(pumpDepth));
        }

        // A pump exactly at reservoirDepth is allowed and returns the flowing pressure unchanged.
        if (pumpDepth > reservoirDepth)
        {
            throw new ArgumentException("Pump depth cannot be below the producing interval.", nameof(pumpDepth));
        }

        // The result has no lower bound, so a shallow pump with a low flowing pressure can give a
        // negative suction pressure.
        return flowingBottomholePressure - Head.ToPressure(reservoirDepth - pumpDepth, specificGravity);
    }
}
