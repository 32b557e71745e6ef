using System;
using System.Collections.Generic;

using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// A validated, immutable oil production history for variable-pressure rate-normalized tests.
/// Unlike <see cref="GasDailySeries"/>, no pseudopressure is required — the normalization inputs are
/// (rate, drawdown), not a pseudopressure drawdown.
/// </summary>
public sealed class OilDailySeries
{
    /// <summary>Initial reservoir pressure at well start; drawdown is measured from this value.</summary>
    public Pressure InitialPressure { get; }

    public IReadOnlyList<OilDailySample> Samples { get; }

    private OilDailySeries(Pressure initialPressure, IReadOnlyList<OilDailySample> samples)
    {
        InitialPressure = initialPressure;
        Samples = samples;
    }

    /// <param name="initialPressure">Initial reservoir pressure at well start.</param>
    /// <param name="samples">Daily rate and flowing pressure; times strictly increase after t = 0.</param>
    public static OilDailySeries Create(
        Pressure initialPressure,
        IReadOnlyList<OilDailySample> samples)
    {
        ArgumentNullException.ThrowIfNull(initialPressure);
        ArgumentNullException.ThrowIfNull(samples);
        // The initial pressure and each flowing pressure are checked against the same pressure
        // bounds.
        PressureBounds.Any.Validate(initialPressure, nameof(initialPressure));

        if (samples.Count == 0)
            throw new ArgumentException("Daily series is empty.", nameof(samples));

        // Seeding with 0 refuses a sample at t = 0, which would give a zero elapsed time in the
        // superposition sums.
        double previousTime = 0d;
        for (int i = 0; i < samples.Count; i++)
        {
            OilDailySample sample = samples[i];
            // TimeDays is a plain double, so it needs no null check; ValidateClockTime checks that
            // it is finite.
            ArgumentNullException.ThrowIfNull(sample.OilRate);
            ArgumentNullException.ThrowIfNull(sample.FlowingPressure);

            DailySeriesValidation.ValidateClockTime(sample.TimeDays, previousTime, i, nameof(samples));
            PressureBounds.Any.Validate(sample.FlowingPressure, "sample.FlowingPressure");

            previousTime = sample.TimeDays;
        }

        // The list is stored as passed, not copied.
        return new OilDailySeries(initialPressure, samples);
    }
}
