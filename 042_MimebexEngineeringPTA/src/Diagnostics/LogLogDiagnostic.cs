using System;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PTA.Buildup;

namespace Mimebex.Engineering.PTA.Diagnostics;

/// <summary>
/// Builds the log-log (Bourdet) diagnostic overlay for a series — drawdown, buildup, or falloff — so the
/// interpreter can read regime and downhole state (wellbore storage, fracture linearity, radial flow, the
/// pseudosteady-state unit slope) straight off the plot sheet.
/// </summary>
/// <remarks>
/// The derivative is formed on the time series itself — the series is never remodelled. The time column is
/// labelled per <see cref="DiagnosticTimeBasis"/>. The smoothing radius is part of the returned series, not
/// a policy of this class.
/// </remarks>
public static class LogLogDiagnostic
{
    /// <summary>Default smoothing radius in natural-log time (recommended operational value). Callers own it.</summary>
    public const double DefaultSmoothingL = 0.1;

    /// <summary>Default pressure unit for the diagnostic series.</summary>
    public const string DefaultPressureUnit = "psi";

    /// <summary>Builds a drawdown log-log series. Time is elapsed producing time (hours).</summary>
    public static LogLogDiagnosticSeries FromDrawdown(
        double[] times,
        double[] deltaPressures,
        double smoothingL = DefaultSmoothingL)
    {
        // Validate up front: BourdetDerivative.CalculateDrawdown would surface the same failure, but
        // relying on its exception type would let the publisher's contract drift with that implementation.
        ValidateSeries(times, deltaPressures);
        // Zero passes, so an unsmoothed derivative is allowed; only a negative radius is rejected.
        ValidateSmoothing(smoothingL);

        var bourdet = BourdetDerivative.CalculateDrawdown(times, deltaPressures, smoothingL);
        var points = AlignPoints(times, deltaPressures, bourdet);
        return new LogLogDiagnosticSeries(
            DiagnosticTimeBasis.DeltaT,
            smoothingL,
            TimeUnitFor(DiagnosticTimeBasis.DeltaT),
            DefaultPressureUnit,
            null,
            points);
    }

    /// <summary>Builds a buildup log-log series on the requested shut-in time basis.</summary>
    public static LogLogDiagnosticSeries FromBuildup(
        double productionTime,
        double[] shutInTimes,
        double[] deltaPressures,
        DiagnosticTimeBasis timeBasis = DiagnosticTimeBasis.Agarwal,
        double smoothingL = DefaultSmoothingL)
    {
        ValidateSeries(shutInTimes, deltaPressures);
        ValidateSmoothing(smoothingL);
        // Tp is checked after the series, so a bad series is reported first even when Tp is also
        // bad.
        TimeBounds.HoursPositive.Validate(productionTime, nameof(productionTime));

        // Superposition has no arm here and falls to the default throw; a single-Tp buildup cannot
        // take a multi-rate basis.
        return timeBasis switch
        {
            DiagnosticTimeBasis.Agarwal => BuildBuildupAgarwal(productionTime, shutInTimes, deltaPressures, smoothingL),
            DiagnosticTimeBasis.Horner => BuildBuildupHorner(productionTime, shutInTimes, deltaPressures, smoothingL),
            DiagnosticTimeBasis.DeltaT => BuildBuildupDeltaT(productionTime, shutInTimes, deltaPressures, smoothingL),
            _ => throw new ArgumentOutOfRangeException(
                nameof(timeBasis), timeBasis, "Unsupported diagnostic time basis.")
        };
    }

    /// <summary>
    /// Physical unit of the time column for a basis. <see cref="DiagnosticTimeBasis.Horner"/> carries no
    /// physical unit — it is the dimensionless Horner time ratio — so it reports <c>"1"</c>.
    /// </summary>
    /// <remarks>Also the single home of the label, so a renderer can read it without holding a series.</remarks>
    public static string TimeUnitFor(DiagnosticTimeBasis timeBasis) => timeBasis switch
    {
        DiagnosticTimeBasis.DeltaT => "h",
        DiagnosticTimeBasis.Agarwal => "h",
        DiagnosticTimeBasis.Horner => "1",
        DiagnosticTimeBasis.Superposition => "h",
        _ => throw new ArgumentOutOfRangeException(nameof(timeBasis), timeBasis, "Unsupported diagnostic time basis.")
    };

    private static LogLogDiagnosticSeries BuildBuildupAgarwal(
        double tp, double[] shutInTimes, double[] deltaPressures, double smoothingL)
    {
        // AlignPoints matches these derivative times against the Agarwal times, so both must come
        // out on the same Agarwal column or Find cannot resolve them.
        var bourdet = BourdetDerivative.CalculateBuildup(tp, shutInTimes, deltaPressures, smoothingL);
        // Δte = Δt·Tp/(Δt + Tp); Tp = 10 h, Δt = 5 h gives 50/15 ≈ 3.33 h. Δte stays below both Δt
        // and Tp.
        var agarwalTimes = Buildup.Buildup.AgarwalEquivalentTime(tp, shutInTimes);
        var points = AlignPoints(agarwalTimes, deltaPressures, bourdet);
        return new LogLogDiagnosticSeries(
            DiagnosticTimeBasis.Agarwal,
            smoothingL,
            TimeUnitFor(DiagnosticTimeBasis.Agarwal),
            DefaultPressureUnit,
            tp,
            points);
    }

    private static LogLogDiagnosticSeries BuildBuildupHorner(
        double tp, double[] shutInTimes, double[] deltaPressures, double smoothingL)
    {
        var bourdet = BourdetDerivative.CalculateBuildupHorner(tp, shutInTimes, deltaPressures, smoothingL);

        // Each derivative time is a shut-in time: resolve it back to its sample to take the matching dP,
        // and report the Horner time ratio for that shut-in time as the abscissa.
        var points = new LogLogDiagnosticPoint[bourdet.Length];
        var axis = new TimeAxisMatcher(shutInTimes);
        for (int i = 0; i < bourdet.Length; i++)
        {
            var (t, bourdetVal) = bourdet[i];
            int index = axis.Find(t);
            // Tp = 10 h, Δt = 5 h gives (10 + 5)/5 = 3. The ratio falls as Δt grows, so the
            // abscissa runs in reverse of shut-in order while the points keep derivative order.
            double ratio = Buildup.Buildup.HornerTimeRatio(tp, t);
            points[i] = new LogLogDiagnosticPoint(ratio, deltaPressures[index], bourdetVal);
        }

        return new LogLogDiagnosticSeries(
            DiagnosticTimeBasis.Horner,
            smoothingL,
            TimeUnitFor(DiagnosticTimeBasis.Horner),
            DefaultPressureUnit,
            tp,
            points);
    }

    private static LogLogDiagnosticSeries BuildBuildupDeltaT(
        double tp, double[] shutInTimes, double[] deltaPressures, double smoothingL)
    {
        // The Horner routine yields pairs keyed by raw shut-in time, which is exactly this basis's
        // abscissa, so AlignPoints can match them against shutInTimes directly.
        var bourdet = BourdetDerivative.CalculateBuildupHorner(tp, shutInTimes, deltaPressures, smoothingL);
        var points = AlignPoints(shutInTimes, deltaPressures, bourdet);
        // Tp is still reported, because a buildup keeps its production time on every basis.
        return new LogLogDiagnosticSeries(
            DiagnosticTimeBasis.DeltaT,
            smoothingL,
            TimeUnitFor(DiagnosticTimeBasis.DeltaT),
            DefaultPressureUnit,
            tp,
            points);
    }

    private static void ValidateSeries(double[] times, double[] deltaPressures)
    {
        ArgumentNullException.ThrowIfNull(times);
        ArgumentNullException.ThrowIfNull(deltaPressures);
        // Checked before the length rule so an empty series gets its own message.
        if (times.Length == 0)
            throw new ArgumentException("Diagnostic series is empty.", nameof(times));
        if (times.Length < 3)
            throw new ArgumentException("Diagnostic series is too short; at least 3 data points are required.", nameof(times));
        // Lengths are compared only after the minimum-length check, so a short times array is
        // reported as too short even when the lengths also differ.
        if (times.Length != deltaPressures.Length)
            throw new ArgumentException("Times and delta-pressure arrays must have equal length.", nameof(deltaPressures));
    }

    private static void ValidateSmoothing(double smoothingL)
    {
        if (smoothingL < 0)
            throw new ArgumentOutOfRangeException(nameof(smoothingL), smoothingL, "Smoothing L must be non-negative.");
    }

    // BourdetDerivative returns (time, derivative) pairs; recover the matching dP by the shared time column.
    private static LogLogDiagnosticPoint[] AlignPoints(
        double[] axisTimes, double[] deltaPressures, (double Time, double Bourdet)[] bourdet)
    {
        // Sized by the derivative output, not the input, so any sample the derivative leaves out
        // is absent from the overlay.
        var points = new LogLogDiagnosticPoint[bourdet.Length];
        var axis = new TimeAxisMatcher(axisTimes);
        for (int i = 0; i < bourdet.Length; i++)
        {
            var (t, bourdetVal) = bourdet[i];
            int index = axis.Find(t);
            // The abscissa is the derivative's own time, while dP is taken from the input sample
            // that time resolves to.
            points[i] = new LogLogDiagnosticPoint(t, deltaPressures[index], bourdetVal);
        }
        return points;
    }
}
