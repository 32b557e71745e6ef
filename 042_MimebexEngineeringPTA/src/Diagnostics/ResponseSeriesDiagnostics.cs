using System;
using System.Linq;

namespace Mimebex.Engineering.PTA.Diagnostics;

/// <summary>
/// Typed convenience overlays for the response-series contract: each typed series is projected down to the
/// time/delta-p arrays the analysis consumes.
/// </summary>
public static class ResponseSeriesDiagnostics
{
    /// <summary>
    /// Matches the minimum LogLogDiagnostic enforces, so Split fails first with a message naming
    /// the typed series and its count.
    /// </summary>
    private const int MinimumPoints = 3;

    /// <summary>
    /// Log-log diagnostic for an observation-well interference drawdown transient.
    /// </summary>
    public static LogLogDiagnosticSeries ToDiagnostic(
        this Mimebex.Engineering.PTA.TestTypes.InterferenceResponseSeries series,
        double smoothingL = LogLogDiagnostic.DefaultSmoothingL)
    {
        var (times, deltaPressures) = Split(series.Points, nameof(series), p => (p.TimeHours, p.DeltaP));
        // Interference is treated as a drawdown: DeltaT basis, no production time.
        return LogLogDiagnostic.FromDrawdown(times, deltaPressures, smoothingL);
    }

    /// <summary>
    /// Log-log diagnostic for an observation-well injection draw-up.
    /// </summary>
    public static LogLogDiagnosticSeries ToDiagnostic(
        this Mimebex.Engineering.PTA.TestTypes.InjectionResponseSeries series,
        double smoothingL = LogLogDiagnostic.DefaultSmoothingL)
    {
        var (times, deltaPressures) = Split(series.Points, nameof(series), p => (p.TimeHours, p.DeltaP));
        // A draw-up also goes through the drawdown path, so its series carries DeltaT and a null
        // Tp.
        return LogLogDiagnostic.FromDrawdown(times, deltaPressures, smoothingL);
    }

    /// <summary>
    /// Log-log diagnostic for a mobility-bank (plane-2) drawdown response.
    /// </summary>
    public static LogLogDiagnosticSeries ToDiagnostic(
        this Mimebex.Engineering.PTA.TestTypes.MobilityBankResponseSeries series,
        double smoothingL = LogLogDiagnostic.DefaultSmoothingL)
    {
        var (times, deltaPressures) = Split(series.Points, nameof(series), p => (p.TimeHours, p.DeltaP));
        return LogLogDiagnostic.FromDrawdown(times, deltaPressures, smoothingL);
    }

    /// <summary>
    /// Log-log diagnostic for an active-well falloff. Time is shut-in time, analysed on the requested
    /// buildup basis (defaults to the Agarwal equivalent time).
    /// </summary>
    public static LogLogDiagnosticSeries ToDiagnostic(
        this Mimebex.Engineering.PTA.TestTypes.FalloffResponseSeries series,
        DiagnosticTimeBasis timeBasis = DiagnosticTimeBasis.Agarwal,
        double smoothingL = LogLogDiagnostic.DefaultSmoothingL)
    {
        // Rejected before splitting so a wrong basis is reported ahead of any point-count error,
        // and with a reason specific to falloffs.
        RejectSuperposition(timeBasis);
        var (times, deltaPressures) = Split(series.Points, nameof(series), p => (p.ShutInTimeHours, p.DeltaP));
        // Injection time stands in as Tp; FromBuildup requires it to be positive hours and returns
        // it as ProductionTimeHours.
        return LogLogDiagnostic.FromBuildup(series.InjectionTimeHours, times, deltaPressures, timeBasis, smoothingL);
    }

    /// <summary>
    /// Log-log diagnostic for a mobility-bank (plane-2) falloff. Time is shut-in time on the requested
    /// buildup basis.
    /// </summary>
    public static LogLogDiagnosticSeries ToDiagnostic(
        this Mimebex.Engineering.PTA.TestTypes.MobilityBankFalloffResponseSeries series,
        DiagnosticTimeBasis timeBasis = DiagnosticTimeBasis.Agarwal,
        double smoothingL = LogLogDiagnostic.DefaultSmoothingL)
    {
        RejectSuperposition(timeBasis);
        var (times, deltaPressures) = Split(series.Points, nameof(series), p => (p.ShutInTimeHours, p.DeltaP));
        return LogLogDiagnostic.FromBuildup(series.InjectionTimeHours, times, deltaPressures, timeBasis, smoothingL);
    }

    /// <summary>
    /// Log-log diagnostic for a multi-rate test, on superposition time.
    /// </summary>
    /// <remarks>
    /// The series ends carry a null derivative, so the diagnostic takes only the points that carry a
    /// derivative and needs at least three of them; a short history can fall below that.
    /// </remarks>
    public static LogLogDiagnosticSeries ToDiagnostic(
        this Mimebex.Engineering.PTA.TestTypes.MultiRateAnalysisSeries series)
    {
        ArgumentNullException.ThrowIfNull(series.Points);

        // Points without a derivative are dropped; the rest keep input order, and their dP is
        // carried as given.
        var points = series.Points
            .Where(p => p.BourdetOnSuperpositionTime.HasValue)
            .Select(p => new LogLogDiagnosticPoint(
                p.SuperpositionTimeHours, p.DeltaP, p.BourdetOnSuperpositionTime!.Value))
            .ToArray();

        // The count is taken after filtering, so a series with three or more points can still fail
        // here.
        if (points.Length < MinimumPoints)
        {
            throw new ArgumentException(
                $"A multi-rate diagnostic needs at least {MinimumPoints} points carrying a Bourdet " +
                $"derivative; {points.Length} of {series.Points.Length} do. The derivative is null " +
                "at the series ends, so a short rate history cannot be diagnosed.",
                nameof(series));
        }

        // Smoothing and pressure unit come from the series rather than the defaults, because the
        // derivative was computed upstream; Tp is null since there is no single production period.
        return new LogLogDiagnosticSeries(
            DiagnosticTimeBasis.Superposition,
            series.SmoothingL,
            LogLogDiagnostic.TimeUnitFor(DiagnosticTimeBasis.Superposition),
            series.PressureUnit,
            null,
            points);
    }

    private static void RejectSuperposition(DiagnosticTimeBasis timeBasis)
    {
        if (timeBasis == DiagnosticTimeBasis.Superposition)
            throw new ArgumentOutOfRangeException(
                nameof(timeBasis), timeBasis,
                "Superposition time is a multi-rate basis; a falloff has a single injection period. " +
                "Use Agarwal, Horner, or DeltaT.");
    }

    // Splits a point array into the (time, delta-p) column pair both buildup and drawdown analysis consume.
    private static (double[] Times, double[] DeltaPressures) Split<TPoint>(
        TPoint[] points, string paramName, Func<TPoint, (double Time, double DeltaP)> select)
    {
        ArgumentNullException.ThrowIfNull(points);
        if (points.Length < MinimumPoints)
        {
            throw new ArgumentException(
                $"A log-log diagnostic needs at least {MinimumPoints} points; the series has {points.Length}.",
                paramName);
        }

        var times = new double[points.Length];
        var deltaPressures = new double[points.Length];
        for (int i = 0; i < points.Length; i++)
        {
            (times[i], deltaPressures[i]) = select(points[i]);
        }
        return (times, deltaPressures);
    }
}
