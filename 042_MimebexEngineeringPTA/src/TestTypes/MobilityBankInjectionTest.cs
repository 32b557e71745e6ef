/*
 * Extends the plain injection and falloff results of a radial composite model with that model's
 * mobility-bank parameters. Each evaluation checks its inputs, runs the matching InjectionTest or
 * FalloffTest evaluation once, and copies every base point into a new point carrying the model's
 * mobility ratio and front radius. The wrapped series also record the storativity ratio and fixed
 * unit labels. The four single-value methods null-check the model and forward to the base tests
 * without adding anything.
 */
using Mimebex.Engineering.PTA.Models;
using Mimebex.Engineering.PTA.RadialComposite;

namespace Mimebex.Engineering.PTA.TestTypes;

/// <summary>
/// Mobility ratio and front radius come from the model, so they are the same in every point of one
/// series; only time, pressure and rate change from point to point.
/// </summary>
public readonly record struct MobilityBankResponsePoint(
    double TimeHours,
    double DeltaP,
    double InjectionRate,
    double SignedRate,
    double MobilityRatio,
    double FrontRadiusFt);

/// <summary>
/// HornerTimeRatio is nullable and is copied from the base falloff point as it is, so a missing
/// ratio there stays null here.
/// </summary>
public readonly record struct MobilityBankFalloffResponsePoint(
    double ShutInTimeHours,
    double DeltaP,
    double AgarwalEquivalentTimeHours,
    double? HornerTimeRatio,
    double InjectionRate,
    double MobilityRatio,
    double FrontRadiusFt);

/// <summary>
/// The signed rate is kept once for the whole series, because the falloff point has no per-point
/// signed rate.
/// </summary>
public readonly record struct MobilityBankFalloffResponseSeries(
    double InjectionTimeHours,
    double InjectionRate,
    double SignedRate,
    double MobilityRatio,
    double StorativityRatio,
    double FrontRadiusFt,
    string TimeUnit,
    string PressureUnit,
    string RateUnit,
    MobilityBankFalloffResponsePoint[] Points)
{
    /// <summary>
    /// Reads Points directly, so a default-constructed series, whose Points is null, throws here
    /// instead of returning zero.
    /// </summary>
    public int Count => Points.Length;
}

public static class MobilityBankInjectionTest
{
    /// <summary>
    /// These unit labels are attached to every series built below, whatever units the model's
    /// inputs were given in.
    /// </summary>
    public const string DefaultTimeUnit = "h";
    public const string DefaultPressureUnit = "psi";
    public const string DefaultRateUnit = "STB/d";

    /// <summary>
    /// The model is checked here, before InjectionTest is reached, so a null model fails at this
    /// method.
    /// </summary>
    public static double PressureDrop(
        RadialCompositeModel model,
        double time,
        double injectionRateMagnitude)
    {
        ArgumentNullException.ThrowIfNull(model);
        return InjectionTest.PressureDrop(model, time, injectionRateMagnitude);
    }

    public static double PressureRise(
        RadialCompositeModel model,
        double time,
        double injectionRateMagnitude)
    {
        ArgumentNullException.ThrowIfNull(model);
        return InjectionTest.PressureRise(model, time, injectionRateMagnitude);
    }

    /// <summary>
    /// Injection time and shut-in time are passed through separately, and the falloff test combines
    /// them.
    /// </summary>
    public static double FalloffPressureDrop(
        RadialCompositeModel model,
        double injectionTime,
        double shutInTime,
        double injectionRateMagnitude)
    {
        ArgumentNullException.ThrowIfNull(model);
        return FalloffTest.PressureDrop(model, injectionTime, shutInTime, injectionRateMagnitude);
    }

    public static double FalloffPressureExcess(
        RadialCompositeModel model,
        double injectionTime,
        double shutInTime,
        double injectionRateMagnitude)
    {
        ArgumentNullException.ThrowIfNull(model);
        return FalloffTest.PressureExcess(model, injectionTime, shutInTime, injectionRateMagnitude);
    }

    public static MobilityBankResponseSeries Evaluate(
        double[] observationTimes,
        double injectionRateMagnitude,
        RadialCompositeModel model)
    {
        ArgumentNullException.ThrowIfNull(observationTimes);
        ArgumentNullException.ThrowIfNull(model);
        // The rate is checked before the base series is built, so the shared rate check runs
        // before any evaluation work.
        InjectionTest.ValidateInjectionRate(injectionRateMagnitude);

        InjectionResponseSeries baseSeries = InjectionTest.Evaluate(observationTimes, injectionRateMagnitude, model);

        // The output has the same length and order as the base series. For example, three
        // observation times that give three base points give three mobility-bank points.
        MobilityBankResponsePoint[] points = new MobilityBankResponsePoint[baseSeries.Points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            InjectionResponsePoint point = baseSeries.Points[i];
            points[i] = new MobilityBankResponsePoint(
                point.TimeHours,
                point.DeltaP,
                point.InjectionRate,
                point.SignedRate,
                model.MobilityRatio,
                model.FrontRadiusFt);
        }

        // The series-level signed rate is taken from the base series, while the magnitude is the
        // caller's input.
        return new MobilityBankResponseSeries(
            injectionRateMagnitude,
            baseSeries.SignedRate,
            model.MobilityRatio,
            model.StorativityRatio,
            model.FrontRadiusFt,
            DefaultTimeUnit,
            DefaultPressureUnit,
            DefaultRateUnit,
            points);
    }

    public static MobilityBankFalloffResponseSeries EvaluateFalloff(
        double[] shutInTimes,
        double injectionTime,
        double injectionRateMagnitude,
        RadialCompositeModel model)
    {
        ArgumentNullException.ThrowIfNull(shutInTimes);
        ArgumentNullException.ThrowIfNull(model);
        InjectionTest.ValidateInjectionRate(injectionRateMagnitude);

        // Injection time is not checked here and goes straight to FalloffTest.
        FalloffResponseSeries baseSeries = FalloffTest.Evaluate(shutInTimes, injectionTime, injectionRateMagnitude, model);

        MobilityBankFalloffResponsePoint[] points = new MobilityBankFalloffResponsePoint[baseSeries.Points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            FalloffResponsePoint point = baseSeries.Points[i];
            points[i] = new MobilityBankFalloffResponsePoint(
                point.ShutInTimeHours,
                point.DeltaP,
                point.AgarwalEquivalentTimeHours,
                point.HornerTimeRatio,
                point.InjectionRate,
                model.MobilityRatio,
                model.FrontRadiusFt);
        }

        // Injection time is stored first, so the falloff series can be read without the caller's
        // inputs.
        return new MobilityBankFalloffResponseSeries(
            injectionTime,
            injectionRateMagnitude,
            baseSeries.SignedRate,
            model.MobilityRatio,
            model.StorativityRatio,
            model.FrontRadiusFt,
            DefaultTimeUnit,
            DefaultPressureUnit,
            DefaultRateUnit,
            points);
    }

    public static MobilityBankResponseSeries Evaluate(
        double[] observationTimes,
        double injectionRateMagnitude,
        Fluid fluid,
        Well well,
        Reservoir reservoir,
        double mobilityRatio,
        double storativityRatio,
        double frontRadiusFt)
    {
        // The model is built before observationTimes is checked, so any error from the model's
        // constructor comes before the null check in the other overload.
        RadialCompositeModel model = new(
            fluid,
            well,
            reservoir,
            mobilityRatio,
            storativityRatio,
            frontRadiusFt);

        return Evaluate(
            observationTimes,
            injectionRateMagnitude,
            model);
    }
}
