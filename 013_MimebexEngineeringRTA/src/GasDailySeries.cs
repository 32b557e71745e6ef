using System;
using System.Collections.Generic;

using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// A validated, immutable daily gas production history with pseudopressure data.
/// Times are elapsed days on a consistent clock with well start at t = 0.
/// </summary>
public sealed class GasDailySeries
{
    /// <summary>Initial reservoir pseudopressure at well start.</summary>
    public PseudoPressure InitialPseudopressure { get; }

    public IReadOnlyList<GasDailySample> Samples { get; }

    private GasDailySeries(
        PseudoPressure initialPseudopressure,
        IReadOnlyList<GasDailySample> samples)
    {
        InitialPseudopressure = initialPseudopressure;
        Samples = samples;
    }

    /// <param name="initialPseudopressure">Initial real-gas pseudopressure at well start.</param>
    /// <param name="samples">Daily rate and flowing pseudopressure; times strictly increase after t = 0.</param>
    public static GasDailySeries Create(
        PseudoPressure initialPseudopressure,
        IReadOnlyList<GasDailySample> samples)
    {
        ArgumentNullException.ThrowIfNull(initialPseudopressure);
        ArgumentNullException.ThrowIfNull(samples);
        // Every consumer of the series is guaranteed at least one sample.
        if (samples.Count == 0)
            throw new ArgumentException("Daily series is empty.", nameof(samples));

        // Seeding with 0 refuses a sample at t = 0. Such a sample would give a zero elapsed time
        // inside the superposition logarithm and square root.
        double previousTime = 0d;
        for (int i = 0; i < samples.Count; i++)
        {
            GasDailySample sample = samples[i];
            // These null checks must come before ValidateClockTime, which reads sample.Time.Days.
            ArgumentNullException.ThrowIfNull(sample.Time);
            ArgumentNullException.ThrowIfNull(sample.GasRate);
            ArgumentNullException.ThrowIfNull(sample.FlowingPseudopressure);

            DailySeriesValidation.ValidateClockTime(sample.Time.Days, previousTime, i, nameof(samples));
            previousTime = sample.Time.Days;
        }

        // The list is stored as passed, not copied.
        return new GasDailySeries(initialPseudopressure, samples);
    }
}
