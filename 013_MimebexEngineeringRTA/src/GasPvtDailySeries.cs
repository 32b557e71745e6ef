using System;
using System.Collections.Generic;

using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// A validated, immutable gas production history for variable-pressure rate-normalized tests.
/// Unlike <see cref="GasDailySeries"/>, no pseudopressure is required — the normalization inputs are
/// (rate, drawdown), not a pseudopressure drawdown.
/// </summary>
public sealed class GasPvtDailySeries
{
    /// <summary>Initial reservoir pressure at well start; drawdown is measured from this value.</summary>
    public Pressure InitialPressure { get; }

    public IReadOnlyList<GasPvtDailySample> Samples { get; }

    private GasPvtDailySeries(Pressure initialPressure, IReadOnlyList<GasPvtDailySample> samples)
    {
        InitialPressure = initialPressure;
        Samples = samples;
    }

    /// <param name="initialPressure">Initial reservoir pressure at well start.</param>
    /// <param name="samples">Daily rate and flowing pressure; times strictly increase after t = 0.</param>
    public static GasPvtDailySeries Create(
        Pressure initialPressure,
        IReadOnlyList<GasPvtDailySample> samples)
    {
        ArgumentNullException.ThrowIfNull(initialPressure);
        ArgumentNullException.ThrowIfNull(samples);
        // The initial pressure is bound-checked before any sample. Each flowing pressure is
        // checked against the same bounds below.
        PressureBounds.Any.Validate(initialPressure, nameof(initialPressure));

        if (samples.Count == 0)
            throw new ArgumentException("Daily series is empty.", nameof(samples));

        // Seeding with 0 refuses a sample at t = 0, which would give a zero elapsed time in the
        // superposition sums.
        double previousTime = 0d;
        for (int i = 0; i < samples.Count; i++)
        {
            GasPvtDailySample sample = samples[i];
            // The time is not null-checked because TimeDays is a plain double; ValidateClockTime
            // checks that it is finite.
            ArgumentNullException.ThrowIfNull(sample.GasRate);
            ArgumentNullException.ThrowIfNull(sample.FlowingPressure);

            DailySeriesValidation.ValidateClockTime(sample.TimeDays, previousTime, i, nameof(samples));
            PressureBounds.Any.Validate(sample.FlowingPressure, "sample.FlowingPressure");

            previousTime = sample.TimeDays;
        }

        // The list is stored as passed, not copied.
        return new GasPvtDailySeries(initialPressure, samples);
    }
}
