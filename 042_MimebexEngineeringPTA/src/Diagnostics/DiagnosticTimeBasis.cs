namespace Mimebex.Engineering.PTA.Diagnostics;

/// <summary>
/// The time basis a log-log (Bourdet) diagnostic derivative is taken on — and therefore what its abscissa
/// means and in which units.
/// </summary>
/// <remarks>
/// <see cref="Agarwal"/> and <see cref="Horner"/> are shut-in-referenced: they measure how long a buildup
/// or a falloff has been shut in, and differ only in how production time Tp enters.
/// <para>
/// For a <em>drawdown</em> <see cref="DeltaT"/> is the only basis. <see cref="Superposition"/> is the
/// multi-rate basis and is not accepted for a falloff.
/// </para>
/// </remarks>
public enum DiagnosticTimeBasis
{
    /// <summary>Elapsed time in hours: producing time on a drawdown, shut-in time Δt on a buildup or falloff.</summary>
    DeltaT,

    /// <summary>
    /// Horner's shut-in time ratio (Tp + Δt)/Δt, dimensionless.
    /// </summary>
    Horner,

    /// <summary>
    /// Agarwal's equivalent time Δte = Δt·Tp/(Δt + Tp), in hours; the default basis for a buildup or falloff.
    /// </summary>
    Agarwal,

    /// <summary>
    /// Multi-rate superposition time, in hours, used by
    /// <see cref="ResponseSeriesDiagnostics.ToDiagnostic(Mimebex.Engineering.PTA.TestTypes.MultiRateAnalysisSeries)"/>.
    /// </summary>
    Superposition
}
