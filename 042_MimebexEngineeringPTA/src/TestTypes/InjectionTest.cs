/*
 * Models a constant-rate injection test on a supplied PTA model. A non-negative injection
 * magnitude is validated and negated into the models' signed-rate convention, and the model's
 * pressure drop is evaluated either at one time or across a sorted time array. Evaluate validates
 * the whole time array first. It then calls PressureDrop for each point, which checks that time
 * and the rate again, and packs the results with fixed hour, psi and STB/d unit labels.
 * PressureRise is the negated drop, so for an injection it reports the pressure increase.
 */
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Models;

namespace Mimebex.Engineering.PTA.TestTypes;

public static class InjectionTest
{
    public const string DefaultPressureUnit = "psi";
    public const string DefaultRateUnit = "STB/d";
    public const string DefaultTimeUnit = "h";

    /// <summary>
    /// Converts an injection rate magnitude |q| into the signed-rate convention used by the
    /// models, where injection is a negative rate.
    /// </summary>
    public static double ToSignedRate(double injectionRateMagnitude)
    {
        ValidateInjectionRate(injectionRateMagnitude);
        return -injectionRateMagnitude;
    }

    public static void ValidateInjectionRate(double injectionRateMagnitude)
    {
        // IsFinite rejects NaN and both infinities, and a NaN would otherwise pass the < 0 test.
        // Zero is accepted, and PressureDrop then returns 0.
        if (!double.IsFinite(injectionRateMagnitude) || injectionRateMagnitude < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(injectionRateMagnitude),
                injectionRateMagnitude,
                "Injection rate magnitude must be a non-negative finite value.");
        }
    }

    /// <summary>
    /// Model pressure drop for a constant injection, evaluated with the signed (negative) rate.
    /// Returns zero at time zero or for a zero injection rate.
    /// </summary>
    public static double PressureDrop(
        PtaModelBase model,
        double time,
        double injectionRateMagnitude)
    {
        ArgumentNullException.ThrowIfNull(model);
        ValidateInjectionRate(injectionRateMagnitude);
        TimeBounds.Hours.Validate(time, nameof(time));

        // The checks above run before this shortcut, so an invalid time still throws even when the
        // rate is zero.
        if (time == 0 || injectionRateMagnitude == 0)
        {
            return 0;
        }

        // The model receives the negative rate; for example, a magnitude of 500 is passed as -500.
        return model.PressureDrop(time, ToSignedRate(injectionRateMagnitude));
    }

    public static double PressureRise(
        PtaModelBase model,
        double time,
        double injectionRateMagnitude)
        => -PressureDrop(model, time, injectionRateMagnitude);

    /// <summary>
    /// Evaluates pressure response at a supplied sorted time array for a constant injection.
    /// </summary>
    public static InjectionResponseSeries Evaluate(
        double[] observationTimes,
        double injectionRateMagnitude,
        PtaModelBase model)
    {
        ArgumentNullException.ThrowIfNull(observationTimes);
        ArgumentNullException.ThrowIfNull(model);
        ValidateInjectionRate(injectionRateMagnitude);
        ValidateObservationTimes(observationTimes);

        // Computed once for the series header; each point carries both the magnitude and this
        // signed value.
        var signedRate = ToSignedRate(injectionRateMagnitude);
        var points = new InjectionResponsePoint[observationTimes.Length];
        for (var i = 0; i < observationTimes.Length; i++)
        {
            var t = observationTimes[i];
            var dp = PressureDrop(model, t, injectionRateMagnitude);
            points[i] = new InjectionResponsePoint(t, dp, injectionRateMagnitude, signedRate);
        }

        return new InjectionResponseSeries(
            injectionRateMagnitude,
            signedRate,
            DefaultTimeUnit,
            DefaultPressureUnit,
            DefaultRateUnit,
            points);
    }

    private static void ValidateObservationTimes(double[] observationTimes)
    {
        if (observationTimes.Length == 0)
        {
            throw new ArgumentException("Observation series is empty.", nameof(observationTimes));
        }

        for (var i = 0; i < observationTimes.Length; i++)
        {
            TimeBounds.Hours.Validate(observationTimes[i], nameof(observationTimes) + "[i]");
            // Only a decrease fails, so repeated times such as [1, 1, 2] are accepted while [2, 1]
            // throws.
            if (i > 0 && observationTimes[i] < observationTimes[i - 1])
            {
                throw new ArgumentException(
                    "Observation times must be sorted in ascending order.",
                    nameof(observationTimes));
            }
        }
    }
}
