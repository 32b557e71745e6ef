using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.AL.ESP;

/// <summary>
/// The speed that suits the well.
///
/// Changing the speed with a variable-speed drive moves the pump's
/// whole curve up or down: by the affinity laws rate goes with speed,
/// head with the square of speed and power with the cube.
///
/// This scans the controller's range in steps of the given size,
/// solves the pump where its curve meets the well at each speed,
/// keeps the frequency where the rate sits inside the pump's envelope
/// and the load inside the motor's limit, and among the frequencies
/// that pass, the one that lifts the most fluid to the surface wins.
/// </summary>
public static class Vsd
{
    /// <summary>
    /// The best frequency over the given range, or <c>null</c> when
    /// no frequency in the range puts the well inside the pump's
    /// envelope and the motor's load.
    /// </summary>
    public static VsdResult? BestFrequency(VsdInput input)
    {
        Validate(input);

        // Only elements 0 and 2 are used, as the lowest and highest rate allowed at reference
        // speed.
        var range = Curve.OperatingRange(input.CurveFlowRates, input.CurveEfficiencies, 0.8);
        var minimumRate = range[0];
        var maximumRate = range[2];

        VsdResult? best = null;

        foreach (var frequency in Frequencies(input))
        {
            var candidate = OperatingPointAt(input, frequency, minimumRate, maximumRate);

            if (candidate is null)
            {
                continue;
            }

            // Strict greater-than keeps the lower frequency when two give the same rate, since
            // frequencies are scanned upward.
            if (best is null || candidate.FlowRate > best.FlowRate)
            {
                best = candidate;
            }
        }

        return best;
    }

    private static IEnumerable<double> Frequencies(VsdInput input)
    {
        var span = input.MaximumFrequency - input.MinimumFrequency;
        // The 1e-9 keeps a span that is a whole number of steps from losing its last frequency
        // when the division lands just under the integer.
        var steps = (int)Math.Floor(span / input.FrequencyStep + 1e-9);

        for (var i = 0; i <= steps; i++)
        {
            // Each value is built from the minimum rather than summed, so rounding does not
            // accumulate. The top may be missed: 40 to 60 in steps of 3 gives 40 through 58.
            yield return input.MinimumFrequency + (i * input.FrequencyStep);
        }
    }

    /// <summary>
    /// The operating point at one frequency, where the pump and the
    /// well agree there, or <c>null</c> when they do not meet inside
    /// the pump's range or the motor is overloaded.
    /// </summary>
    private static VsdResult? OperatingPointAt(
        VsdInput input,
        double frequency,
        double minimumRate,
        double maximumRate)
    {
        var speedFactor = frequency / input.ReferenceFrequency;

        var solution = OperatingPointSolver.Solve(
            input.CurveFlowRates,
            input.CurveHeads,
            input.CurveEfficiencies,
            speedFactor,
            input.NumberOfStages,
            input.SystemFlowRates,
            input.SystemHeads);

        if (solution is null)
        {
            return null;
        }

        // The envelope scales with speed as rate does. At 50 Hz on a 60 Hz reference, 1000–3000
        // becomes about 833–2500.
        if (solution.FlowRate < minimumRate * speedFactor || solution.FlowRate > maximumRate * speedFactor)
        {
            return null;
        }

        // A non-positive efficiency is rejected before it reaches the horsepower calculation.
        if (solution.Efficiency <= 0.0)
        {
            return null;
        }

        var efficiency = solution.Efficiency;
        var brakeHorsepower = Pump.BrakeHorsepowerFromRate(
            solution.FlowRate, solution.TotalHead, input.SpecificGravity, efficiency);
        // For example, 90 brake horsepower on a 100 hp motor is a load of 0.9.
        var loadFraction = brakeHorsepower / input.MotorRatedPower;

        if (loadFraction > input.MaximumLoadFraction)
        {
            return null;
        }

        return new VsdResult
        {
            Frequency = frequency,
            FlowRate = solution.FlowRate,
            HeadPerStage = solution.HeadPerStage,
            TotalHead = solution.TotalHead,
            Efficiency = efficiency,
            BrakeHorsepower = brakeHorsepower,
            LoadFraction = loadFraction,
            NumberOfStages = input.NumberOfStages
        };
    }

    private static void Validate(VsdInput input)
    {
        ArgumentNullException.ThrowIfNull(input);

        if (input.CurveFlowRates.Length < 2)
        {
            throw new ArgumentException("The pump curve must hold at least 2 points.", nameof(input.CurveFlowRates));
        }

        if (input.CurveHeads.Length != input.CurveFlowRates.Length)
        {
            throw new ArgumentException(
                "The head curve must have the same length as the flow-rate curve.", nameof(input.CurveHeads));
        }

        if (input.CurveEfficiencies.Length != input.CurveFlowRates.Length)
        {
            throw new ArgumentException(
                "The efficiency curve must have the same length as the flow-rate curve.", nameof(input.CurveEfficiencies));
        }

        if (input.SystemFlowRates.Length < 2)
        {
            throw new ArgumentException("The system curve must hold at least 2 points.", nameof(input.SystemFlowRates));
        }

        if (input.SystemHeads.Length != input.SystemFlowRates.Length)
        {
            throw new ArgumentException(
                "The system curve must have the same length as its flow rates.", nameof(input.SystemHeads));
        }

        EspBounds.Frequency.Validate(input.ReferenceFrequency, nameof(input.ReferenceFrequency));
        EspBounds.Frequency.Validate(input.MinimumFrequency, nameof(input.MinimumFrequency));
        EspBounds.Frequency.Validate(input.MaximumFrequency, nameof(input.MaximumFrequency));

        // Equal limits are allowed and scan a single frequency.
        if (input.MinimumFrequency > input.MaximumFrequency)
        {
            throw new ArgumentException("The lowest frequency must not be above the highest.", nameof(input.MinimumFrequency));
        }

        // A positive step also keeps the frequency loop finite.
        if (input.FrequencyStep <= 0.0)
        {
            throw new ArgumentException("The frequency step must be greater than zero.", nameof(input.FrequencyStep));
        }

        EspBounds.StageCount.Validate(input.NumberOfStages, nameof(input.NumberOfStages));
        EspBounds.LoadFraction.Validate(input.MaximumLoadFraction, nameof(input.MaximumLoadFraction));

        if (input.MotorRatedPower <= 0.0)
        {
            throw new ArgumentException("The motor rated power must be greater than zero.", nameof(input.MotorRatedPower));
        }

        if (input.SpecificGravity <= 0.0)
        {
            throw new ArgumentException("The fluid specific gravity must be greater than zero.", nameof(input.SpecificGravity));
        }
    }
}
