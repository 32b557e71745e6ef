namespace Mimebex.Engineering.PTA.Diagnostics;

/// <summary>
/// A self-describing log-log diagnostic overlay — the time column is not ambient context, so the points
/// cannot be detached from how their time was derived or the derivative is uninterpretable.
/// </summary>
/// <param name="TimeBasis">How the time column was derived (see <see cref="DiagnosticTimeBasis"/>).</param>
/// <param name="SmoothingL">
/// The natural-log smoothing radius the derivative was computed over.
/// </param>
/// <param name="TimeUnit">Unit of <see cref="LogLogDiagnosticPoint.Time"/>.</param>
/// <param name="PressureUnit">Unit of <see cref="LogLogDiagnosticPoint.DeltaP"/> and of the derivative.</param>
/// <param name="ProductionTimeHours">
/// Tp, in hours, for a buildup or falloff on any basis; null on a drawdown and on a multi-rate series.
/// </param>
/// <param name="Points">The derivative points, in input order.</param>
public readonly record struct LogLogDiagnosticSeries(
    DiagnosticTimeBasis TimeBasis,
    double SmoothingL,
    string TimeUnit,
    string PressureUnit,
    double? ProductionTimeHours,
    LogLogDiagnosticPoint[] Points)
{
    /// <summary>Number of diagnostic points.</summary>
    public int Count => Points.Length;
}
