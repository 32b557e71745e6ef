/*
 * Builds a validated container for a daily gas-rate series and the initial reservoir properties
 * used in material-balance analysis. Callers must go through Create, which null-checks every
 * argument, bounds-checks initial pressure, viscosity, total compressibility and initial Z-factor,
 * and rejects an empty sample list. It then walks the samples in order, checking each sample's
 * time against the previous one through the shared daily-clock validation, along with its
 * viscosity and compressibility. Only when every check passes does it call the private
 * constructor, so an instance exists only for input that got through these checks.
 */
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.RTA;

/// <summary>
/// Validated daily gas-rate series with the initial reservoir properties used for material-balance analysis.
/// </summary>
public sealed class GasMucDailySeries
{
    public Pressure InitialPressure { get; }

    public PseudoPressure InitialPseudopressure { get; }

    public Viscosity Viscosity { get; }

    public Compressibility TotalCompressibility { get; }

    public GasCompressibilityFactor InitialZFactor { get; }

    public IReadOnlyList<GasMucDailySample> Samples { get; }

    /// <summary>
    /// Private so that Create, with its checks, is the only way to build an instance.
    /// </summary>
    private GasMucDailySeries(
        Pressure initialPressure,
        PseudoPressure initialPseudopressure,
        Viscosity viscosity,
        Compressibility totalCompressibility,
        GasCompressibilityFactor initialZFactor,
        IReadOnlyList<GasMucDailySample> samples)
    {
        InitialPressure = initialPressure;
        InitialPseudopressure = initialPseudopressure;
        Viscosity = viscosity;
        TotalCompressibility = totalCompressibility;
        InitialZFactor = initialZFactor;
        Samples = samples;
    }

    /// <summary>Builds a validated daily series; sample times are checked against the daily clock.</summary>
    public static GasMucDailySeries Create(
        Pressure initialPressure,
        PseudoPressure initialPseudopressure,
        Viscosity viscosity,
        Compressibility totalCompressibility,
        GasCompressibilityFactor initialZFactor,
        IReadOnlyList<GasMucDailySample> samples)
    {
        ArgumentNullException.ThrowIfNull(initialPressure);
        ArgumentNullException.ThrowIfNull(initialPseudopressure);
        ArgumentNullException.ThrowIfNull(viscosity);
        ArgumentNullException.ThrowIfNull(totalCompressibility);
        ArgumentNullException.ThrowIfNull(initialZFactor);
        ArgumentNullException.ThrowIfNull(samples);

        PressureBounds.Any.Validate(initialPressure, nameof(initialPressure));
        ViscosityBounds.Gas.Validate(viscosity, nameof(viscosity));
        // Compressibility is range-checked as its per-psi value, and the parameter name passed
        // includes the PerPsi() call.
        CompressibilityBounds.Any.Validate(totalCompressibility.PerPsi(), $"{nameof(totalCompressibility)}.{nameof(Compressibility.PerPsi)}()");
        ProductionBounds.ZFactor.Validate(initialZFactor.Dmnl, $"{nameof(initialZFactor)}.{nameof(GasCompressibilityFactor.Dmnl)}");
        if (samples.Count == 0)
            throw new ArgumentException("Daily series is empty.", nameof(samples));

        // The first sample's time is checked against 0.0 as its previous time.
        var previous = 0.0;
        var index = 0;
        foreach (var sample in samples)
        {
            ArgumentNullException.ThrowIfNull(sample.GasRate);
            ArgumentNullException.ThrowIfNull(sample.FlowingPseudopressure);
            ArgumentNullException.ThrowIfNull(sample.Viscosity);
            ArgumentNullException.ThrowIfNull(sample.TotalCompressibility);
            // The index is passed so that a rejected time can be tied to its position in the list.
            DailySeriesValidation.ValidateClockTime(sample.TimeDays, previous, index, nameof(samples));
            ViscosityBounds.Gas.Validate(sample.Viscosity, $"{nameof(sample)}.{nameof(GasMucDailySample.Viscosity)}");
            CompressibilityBounds.Any.Validate(sample.TotalCompressibility.PerPsi(), $"{nameof(sample)}.{nameof(GasMucDailySample.TotalCompressibility)}.{nameof(Compressibility.PerPsi)}()");
            // Updated only after all checks on this sample pass, so the next sample is compared
            // with an accepted time.
            previous = sample.TimeDays;
            index++;
        }

        // The sample list is stored as passed, not copied here.
        return new GasMucDailySeries(initialPressure, initialPseudopressure, viscosity, totalCompressibility, initialZFactor, samples);
    }
}
