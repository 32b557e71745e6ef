using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// A retained daily gas sample. ZFactor is the consumer's already calibrated z(p).
/// </summary>
public readonly record struct GasPzDailySample(
	double TimeDays,
	FlowRate GasRate,
	Pressure FlowingPressure,
	GasCompressibilityFactor ZFactor);

/// <summary>
/// A typed retained daily sequence with an explicit initial (pressure, z) origin.
/// </summary>
public sealed class GasPzDailySeries
{
	public Pressure InitialPressure { get; }
	public GasCompressibilityFactor InitialZFactor { get; }
	public IReadOnlyList<GasPzDailySample> Samples { get; }

	/// <summary>
	/// Private, so every instance comes through Create and has passed its checks.
	/// </summary>
	private GasPzDailySeries(
		Pressure initialPressure,
		GasCompressibilityFactor initialZFactor,
		IReadOnlyList<GasPzDailySample> samples)
	{
		InitialPressure = initialPressure;
		InitialZFactor = initialZFactor;
		Samples = samples;
	}

	/// <summary>
	/// Validate a non-empty daily gas/(p,z) series: clock times, pressures and z-factors
	/// are checked against their bounds.
	/// </summary>
	public static GasPzDailySeries Create(
		Pressure initialPressure,
		GasCompressibilityFactor initialZFactor,
		IReadOnlyList<GasPzDailySample> samples)
	{
		ArgumentNullException.ThrowIfNull(initialPressure);
		ArgumentNullException.ThrowIfNull(initialZFactor);
		ArgumentNullException.ThrowIfNull(samples);
		PressureBounds.Any.Validate(initialPressure, nameof(initialPressure));
		ProductionBounds.ZFactor.Validate(
			initialZFactor.Dmnl,
			$"{nameof(initialZFactor)}.{nameof(GasCompressibilityFactor.Dmnl)}");

		// The origin is validated before emptiness. An empty list with a bad origin reports the
		// origin first.
		if (samples.Count == 0)
		{
			throw new ArgumentException("Daily series is empty.", nameof(samples));
		}

		// Starting at zero makes the first sample's time checked against day zero, and each later
		// sample against the one before it.
		double lastTime = 0.0;
		for (int i = 0; i < samples.Count; ++i)
		{
			GasPzDailySample sample = samples[i];
			// Every sample is checked before the series exists. One bad entry rejects the whole
			// list, and i locates it in the error.
			ArgumentNullException.ThrowIfNull(sample.GasRate);
			ArgumentNullException.ThrowIfNull(sample.FlowingPressure);
			ArgumentNullException.ThrowIfNull(sample.ZFactor);
			DailySeriesValidation.ValidateClockTime(
				sample.TimeDays, lastTime, i, nameof(samples));

			PressureBounds.Any.Validate(
				sample.FlowingPressure, $"{nameof(sample)}.{nameof(sample.FlowingPressure)}");
			ProductionBounds.ZFactor.Validate(
				sample.ZFactor.Dmnl,
				$"{nameof(sample)}.{nameof(sample.ZFactor)}."
				+ $"{nameof(GasCompressibilityFactor.Dmnl)}");
			// Advances only after the sample has passed all its checks.
			lastTime = sample.TimeDays;
		}

		return new GasPzDailySeries(initialPressure, initialZFactor, samples);
	}
}
