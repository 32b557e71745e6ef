using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Models;

namespace Mimebex.Engineering.PTA.TestTypes;

/// <summary>
/// One falloff observation. DeltaP is the drop from initial pressure, negative while the pressure
/// stays above it; HornerTimeRatio is null at zero shut-in time.
/// </summary>
public readonly record struct FalloffResponsePoint(
    double ShutInTimeHours,
    double DeltaP,
    double AgarwalEquivalentTimeHours,
    double? HornerTimeRatio,
    double InjectionRate);

/// <summary>
/// Falloff series after an injection period of InjectionTimeHours; InjectionRate is the magnitude
/// and SignedRate its negation.
/// </summary>
public readonly record struct FalloffResponseSeries(
    double InjectionTimeHours,
    double InjectionRate,
    double SignedRate,
    string TimeUnit,
    string PressureUnit,
    string RateUnit,
    FalloffResponsePoint[] Points)
{
    public int Count => Points.Length;
}

/// <summary>
/// Shut-in after a constant injection: by superposition the drop at shut-in time Δt is the model
/// drop at tinj + Δt minus the drop at Δt, both at the signed (negative) injection rate.
/// </summary>
public static class FalloffTest
{
    public const string DefaultPressureUnit = "psi";
    public const string DefaultRateUnit = "STB/d";
    public const string DefaultTimeUnit = "h";

    /// <summary>
    /// Drop from initial pressure at <paramref name="shutInTime"/> after injecting
    /// <paramref name="injectionRateMagnitude"/> for <paramref name="injectionTime"/> hours;
    /// negative while the pressure stays above initial. Zero at zero shut-in time or zero rate.
    /// </summary>
    public static double PressureDrop(
        PtaModelBase model,
        double injectionTime,
        double shutInTime,
        double injectionRateMagnitude)
    {
        ArgumentNullException.ThrowIfNull(model);
        InjectionTest.ValidateInjectionRate(injectionRateMagnitude);
        TimeBounds.HoursPositive.Validate(injectionTime, nameof(injectionTime));
        TimeBounds.Hours.Validate(shutInTime, nameof(shutInTime));

        if (shutInTime == 0 || injectionRateMagnitude == 0)
        {
            return 0;
        }

        return Buildup.Buildup.BuildupPressure(
            model, injectionTime, shutInTime, InjectionTest.ToSignedRate(injectionRateMagnitude));
    }

    /// <summary>The negation of PressureDrop: how far the pressure still stands above initial.</summary>
    public static double PressureExcess(
        PtaModelBase model,
        double injectionTime,
        double shutInTime,
        double injectionRateMagnitude)
        => -PressureDrop(model, injectionTime, shutInTime, injectionRateMagnitude);

    /// <summary>Falloff response at ascending shut-in times.</summary>
    public static FalloffResponseSeries Evaluate(
        double[] shutInTimes,
        double injectionTime,
        double injectionRateMagnitude,
        PtaModelBase model)
    {
        ArgumentNullException.ThrowIfNull(shutInTimes);
        ArgumentNullException.ThrowIfNull(model);
        InjectionTest.ValidateInjectionRate(injectionRateMagnitude);
        TimeBounds.HoursPositive.Validate(injectionTime, nameof(injectionTime));
        if (shutInTimes.Length == 0)
            throw new ArgumentException("Shut-in series is empty.", nameof(shutInTimes));
        for (var i = 0; i < shutInTimes.Length; i++)
        {
            TimeBounds.Hours.Validate(shutInTimes[i], nameof(shutInTimes) + "[i]");
            if (i > 0 && shutInTimes[i] < shutInTimes[i - 1])
                throw new ArgumentException("Shut-in times must be sorted in ascending order.", nameof(shutInTimes));
        }

        var points = new FalloffResponsePoint[shutInTimes.Length];
        for (var i = 0; i < shutInTimes.Length; i++)
        {
            var dt = shutInTimes[i];
            points[i] = new FalloffResponsePoint(
                dt,
                PressureDrop(model, injectionTime, dt, injectionRateMagnitude),
                Buildup.Buildup.AgarwalEquivalentTime(injectionTime, dt),
                dt > 0 ? Buildup.Buildup.HornerTimeRatio(injectionTime, dt) : null,
                injectionRateMagnitude);
        }

        return new FalloffResponseSeries(
            injectionTime,
            injectionRateMagnitude,
            InjectionTest.ToSignedRate(injectionRateMagnitude),
            DefaultTimeUnit,
            DefaultPressureUnit,
            DefaultRateUnit,
            points);
    }
}
