/*
 * Validates a daily oil production series and packages it with its initial pressure and oil
 * formation volume factor. The constructor is private, so Create is the only way to get an
 * instance. Create first checks the initial values for null and against their bounds, then rejects
 * an empty list. It then checks each sample in order, so the first failing input raises the
 * exception.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// A retained daily sample for the variable-p/B oil analysis.
/// </summary>
public readonly record struct OilVariableBoDailySample(
	double TimeDays,
	FlowRate OilRate,
	Pressure FlowingPressure,
	VolumeFactor OilFormationVolumeFactor);

/// <summary>
/// A typed daily sequence with an explicit initial p/B origin.
/// </summary>
public sealed class OilVariableBoDailySeries
{
	public Pressure InitialPressure { get; }
	public VolumeFactor InitialOilFormationVolumeFactor { get; }
	public IReadOnlyList<OilVariableBoDailySample> Samples { get; }

	/// <summary>
	/// The constructor is private, so an instance only exists after Create has passed every check.
	/// </summary>
	private OilVariableBoDailySeries(
		Pressure initialPressure,
		VolumeFactor initialOilFormationVolumeFactor,
		IReadOnlyList<OilVariableBoDailySample> samples)
	{
		InitialPressure = initialPressure;
		InitialOilFormationVolumeFactor = initialOilFormationVolumeFactor;
		Samples = samples;
	}

	/// <summary>
	/// Validate a non-empty daily oil series: clock times, pressures and formation volume
	/// factors are checked against their bounds.
	/// </summary>
	public static OilVariableBoDailySeries Create(
		Pressure initialPressure,
		VolumeFactor initialOilFormationVolumeFactor,
		IReadOnlyList<OilVariableBoDailySample> samples)
	{
		ArgumentNullException.ThrowIfNull(initialPressure);
		ArgumentNullException.ThrowIfNull(initialOilFormationVolumeFactor);
		ArgumentNullException.ThrowIfNull(samples);
		PressureBounds.Any.Validate(initialPressure, nameof(initialPressure));
		ProductionBounds.FormationVolumeFactor.Validate(
			initialOilFormationVolumeFactor.BblPerStb,
			$"{nameof(initialOilFormationVolumeFactor)}.{nameof(VolumeFactor.BblPerStb)}");

		// This check comes after the initial-value checks, so a bad origin is reported before an
		// empty list.
		if (samples.Count == 0)
		{
			throw new ArgumentException("Daily series is empty.", nameof(samples));
		}

		// The first sample's time is compared against zero, and each later sample's time against
		// the sample before it.
		double lastTime = 0.0;
		for (int i = 0; i < samples.Count; ++i)
		{
			OilVariableBoDailySample sample = samples[i];
			// Each member of the sample is null-checked before any bounds check reads it.
			ArgumentNullException.ThrowIfNull(sample.OilRate);
			ArgumentNullException.ThrowIfNull(sample.FlowingPressure);
			ArgumentNullException.ThrowIfNull(sample.OilFormationVolumeFactor);
			DailySeriesValidation.ValidateClockTime(
				sample.TimeDays, lastTime, i, nameof(samples));

			PressureBounds.Any.Validate(
				sample.FlowingPressure, $"{nameof(sample)}.{nameof(sample.FlowingPressure)}");
			ProductionBounds.FormationVolumeFactor.Validate(
				sample.OilFormationVolumeFactor.BblPerStb,
				$"{nameof(sample)}.{nameof(sample.OilFormationVolumeFactor)}."
				+ $"{nameof(VolumeFactor.BblPerStb)}");
			// This update runs only after all checks for this sample pass, so the next comparison
			// uses a time that has already been validated.
			lastTime = sample.TimeDays;
		}

		return new OilVariableBoDailySeries(
			initialPressure,
			initialOilFormationVolumeFactor,
			samples);
	}
}
