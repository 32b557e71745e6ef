using System;
using System.Linq;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.AL.ESP;

/// <summary>
/// The pump, the inflow and the discharge of an electrical submersible installation.
/// </summary>
public sealed record EspOperatingPointInput
{
    /// <summary>Rows of the pump curve's flow-rate column, in ascending order, in barrels of liquid per day.</summary>
    public required double[] CurveFlowRates { get; init; } = [];

    /// <summary>Rows of the pump curve's head column, in feet, one per flow-rate row.</summary>
    public required double[] CurveHeads { get; init; } = [];

    /// <summary>Rows of the pump curve's efficiency column, as a fraction, one per flow-rate row.</summary>
    public required double[] CurveEfficiencies { get; init; } = [];

    /// <summary>Stages in the pump.</summary>
    public required int NumberOfStages { get; init; }

    /// <summary>Drive frequency in hertz.</summary>
    public required double Frequency { get; init; }

    /// <summary>Frequency the pump curve was generated at, in hertz.</summary>
    public required double ReferenceFrequency { get; init; }

    /// <summary>Reservoir pressure, in pounds per square inch, gauge.</summary>
    public required double ReservoirPressure { get; init; }

    /// <summary>Productivity index, in barrels per day per pound per square inch.</summary>
    public required double ProductivityIndex { get; init; }

    /// <summary>Depth of the producing interval, in feet.</summary>
    public required double ReservoirDepth { get; init; }

    /// <summary>True vertical depth of the pump intake, in feet.</summary>
    public required double PumpTvd { get; init; }

    /// <summary>Tubing inner diameter, in inches.</summary>
    public required double TubingId { get; init; }

    /// <summary>Tubing length, in feet.</summary>
    public required double TubingLength { get; init; }

    /// <summary>Wellhead pressure, in pounds per square inch, gauge.</summary>
    public required double WellheadPressure { get; init; }

    /// <summary>Specific gravity of the produced liquid, water having unity.</summary>
    public required double SpecificGravity { get; init; }

    /// <summary>
    /// Produced volume at the pump expressed at the surface, stock barrels per barrel pumped.
    /// </summary>
    public double FormationVolumeFactor { get; init; } = 1d;
}

/// <summary>
/// Electrical submersible pump design and operating point.
/// </summary>
public static class Esp
{
    /// <summary>
    /// Where the pump curve crosses the system curve.
    /// </summary>
    /// <remarks>
    /// The pump curve is shifted by the affinity laws before the two are compared.
    /// The system curve is sampled across the full range of the shifted pump curve.
    /// </remarks>
    public static EspOperatingPointResult? OperatingPoint(EspOperatingPointInput input)
    {
        // Validation must come first because the system curve reads the first and last curve rows
        // and divides by the formation volume factor and productivity index.
        Validate(input);

        double ratio = Curve.SpeedRatio(input.Frequency, input.ReferenceFrequency);
        (double[] flowRates, double[] totalDynamicHeads) = SystemCurve(input, ratio);

        PumpOperatingPoint? crossing = OperatingPointSolver.Solve(
            input.CurveFlowRates, input.CurveHeads, input.CurveEfficiencies, ratio,
            input.NumberOfStages, flowRates, totalDynamicHeads);

        // Null means the two curves do not cross within the shifted pump curve's rate range.
        if (crossing is null)
        {
            return null;
        }

        // Affinity laws: rate scales with the speed ratio and head with its square, so at ratio
        // 1.2 a point of 1000 bbl/d and 500 ft becomes 1200 bbl/d and 720 ft.
        double[] shiftedFlowRates = input.CurveFlowRates.Select(q => q * ratio).ToArray();
        double[] shiftedHeads = input.CurveHeads.Select(h => h * ratio * ratio).ToArray();

        // This refines the crossing against the shifted curves. When it finds none, the solver's
        // coarser rate stands.
        double flowRate = OperatingPointSolver.Crossing(
            shiftedFlowRates, shiftedHeads, input.NumberOfStages,
            flowRates, totalDynamicHeads, crossing.FlowRate) ?? crossing.FlowRate;

        // Intake pressure and head are recomputed at the final rate rather than read from the
        // sampled system curve.
        double intakePressure = PumpIntakePressure(input, flowRate);
        double frictionHead = SystemAnalysis.CalculateFrictionHead(
            flowRate, input.TubingId, input.TubingLength, input.SpecificGravity);
        double totalDynamicHead = TotalDynamicHead.Calculate(
            input.PumpTvd, input.WellheadPressure, intakePressure, frictionHead, input.SpecificGravity);

        // The best-efficiency rate is found on the reference curve and then moved by the speed
        // ratio. With 1500 bbl/d there and a ratio of 1.2, it becomes 1800, so 1350 bbl/d reads as
        // 75 percent.
        double bestEfficiencyPoint = ratio * Curve.BestEfficiencyPoint(
            input.CurveFlowRates, input.CurveEfficiencies);

        // Efficiency is looked up on the unshifted curve, so the rate is first divided back by the
        // speed ratio.
        return new EspOperatingPointResult
        {
            FlowRate = flowRate,
            TotalDynamicHead = totalDynamicHead,
            HeadPerStage = totalDynamicHead / input.NumberOfStages,
            PumpIntakePressure = intakePressure,
            Efficiency = OperatingPointSolver.EfficiencyAt(flowRate / ratio, input.CurveFlowRates, input.CurveEfficiencies),
            PercentOfBestEfficiencyPoint = 100d * flowRate / bestEfficiencyPoint,
            RangeStatus = Curve.RangeStatus(flowRate, shiftedFlowRates, input.CurveEfficiencies),
            NumberOfStages = input.NumberOfStages,
            Frequency = input.Frequency,
        };
    }

    private static (double[] FlowRates, double[] TotalDynamicHeads) SystemCurve(EspOperatingPointInput input, double ratio)
    {
        const int SampleCount = 201;

        // Sampling only spans the shifted pump curve, so the system head is never evaluated at
        // rates the pump curve cannot reach.
        double start = input.CurveFlowRates[0] * ratio;
        double end = input.CurveFlowRates[^1] * ratio;

        double[] flowRates = new double[SampleCount];
        double[] heads = new double[SampleCount];

        for (int i = 0; i < SampleCount; i++)
        {
            // The 201 samples are evenly spaced and include both ends. A shifted range from 0 to
            // 2000 bbl/d gives steps of 10.
            double flowRate = start + ((end - start) * i / (SampleCount - 1d));
            flowRates[i] = flowRate;
            // Inflow uses the pumped rate divided by the formation volume factor, while friction
            // uses the pumped rate itself.
            heads[i] = TotalDynamicHead.CalculateDetailed(
                input.PumpTvd,
                input.WellheadPressure,
                input.ReservoirPressure,
                input.ProductivityIndex,
                flowRate / input.FormationVolumeFactor,
                Submergence(input),
                SystemAnalysis.CalculateFrictionHead(flowRate, input.TubingId, input.TubingLength, input.SpecificGravity),
                input.SpecificGravity);
        }

        return (flowRates, heads);
    }

    /// <summary>
    /// Pressure at the pump intake once the liquid being drawn from the reservoir is accounted for.
    /// </summary>
    private static double PumpIntakePressure(EspOperatingPointInput input, double flowRate)
    {
        // With 1000 bbl/d, a factor of 1 and an index of 2, drawdown is 500 psi. The liquid column
        // between the interval and the pump is subtracted after that.
        double drawdown = flowRate / input.FormationVolumeFactor / input.ProductivityIndex;
        return input.ReservoirPressure - drawdown - Head.ToPressure(Submergence(input), input.SpecificGravity);
    }

    /// <summary>
    /// This is the height of the liquid column from the producing interval up to the intake. It is
    /// never negative.
    /// </summary>
    private static double Submergence(EspOperatingPointInput input) =>
        Math.Max(0d, input.ReservoirDepth - input.PumpTvd);

    private static void Validate(EspOperatingPointInput input)
    {
        ArgumentNullException.ThrowIfNull(input);

        if (input.CurveFlowRates.Length < 2)
        {
            throw new ArgumentException("The pump curve must hold at least 2 points.", nameof(input.CurveFlowRates));
        }

        if (input.CurveHeads.Length != input.CurveFlowRates.Length)
        {
            throw new ArgumentException("The head curve must have the same length as the flow-rate curve.", nameof(input.CurveHeads));
        }

        if (input.CurveEfficiencies.Length != input.CurveFlowRates.Length)
        {
            throw new ArgumentException("The efficiency curve must have the same length as the flow-rate curve.", nameof(input.CurveEfficiencies));
        }

        // Strictly ascending rates keep the sampled range's start below its end.
        for (int i = 1; i < input.CurveFlowRates.Length; i++)
        {
            if (input.CurveFlowRates[i] <= input.CurveFlowRates[i - 1])
            {
                throw new ArgumentException("Flow rates must be in strictly ascending order.", nameof(input.CurveFlowRates));
            }
        }

        EspBounds.StageCount.Validate(input.NumberOfStages, nameof(input.NumberOfStages));
        EspBounds.Frequency.Validate(input.Frequency, nameof(input.Frequency));
        EspBounds.Frequency.Validate(input.ReferenceFrequency, nameof(input.ReferenceFrequency));

        if (input.ProductivityIndex <= 0d)
        {
            throw new ArgumentException("The productivity index must be greater than zero.", nameof(input.ProductivityIndex));
        }

        if (input.SpecificGravity <= 0d)
        {
            throw new ArgumentException("The fluid specific gravity must be greater than zero.", nameof(input.SpecificGravity));
        }

        if (input.FormationVolumeFactor <= 0d)
        {
            throw new ArgumentException("The formation volume factor must be greater than zero.", nameof(input.FormationVolumeFactor));
        }

        if (input.PumpTvd <= 0d)
        {
            throw new ArgumentException("The pump depth must be greater than zero.", nameof(input.PumpTvd));
        }

        // Keeping the pump at or above the interval keeps submergence non-negative.
        if (input.ReservoirDepth < input.PumpTvd)
        {
            throw new ArgumentException("The producing interval cannot be above the pump.", nameof(input.ReservoirDepth));
        }

        if (input.TubingId <= 0d)
        {
            throw new ArgumentException("The tubing inner diameter must be greater than zero.", nameof(input.TubingId));
        }

        // A zero tubing length is allowed.
        if (input.TubingLength < 0d)
        {
            throw new ArgumentException("The tubing length must not be negative.", nameof(input.TubingLength));
        }

        // A zero wellhead pressure is allowed.
        if (input.WellheadPressure < 0d)
        {
            throw new ArgumentException("The wellhead pressure must not be negative.", nameof(input.WellheadPressure));
        }

        if (input.ReservoirPressure <= 0d)
        {
            throw new ArgumentException("The reservoir pressure must be greater than zero.", nameof(input.ReservoirPressure));
        }
    }
}
