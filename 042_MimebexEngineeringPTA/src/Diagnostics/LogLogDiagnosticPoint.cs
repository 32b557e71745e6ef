namespace Mimebex.Engineering.PTA.Diagnostics;

/// <summary>
/// One point of a log-log (Bourdet) diagnostic overlay: the test-local time where the derivative can sit,
/// the pressure change from the per-test baseline, and the Bourdet derivative itself.
/// </summary>
/// <param name="Time">
/// Test-local time in the series' <see cref="LogLogDiagnosticSeries.TimeUnit"/> — hours for drawdown and
/// for buildup on the Agarwal basis, and Horner's time ratio for a Horner buildup.
/// </param>
/// <param name="DeltaP">Pressure change from the per-test baseline, in the station pressure unit.</param>
/// <param name="Bourdet">The Bourdet derivative, in pressure per time unit.</param>
public readonly record struct LogLogDiagnosticPoint(double Time, double DeltaP, double Bourdet);
