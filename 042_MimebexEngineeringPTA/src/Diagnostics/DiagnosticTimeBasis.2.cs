namespace Mimebex.Engineering.PTA.Diagnostics;

/// <summary>
/// Time axis used by a diagnostic plot.
/// </summary>
public enum DiagnosticTimeBasis
{
    /// <summary>Elapsed time since the start of the period.</summary>
    DeltaT,

    /// <summary>Horner time.</summary>
    Horner,

    /// <summary>Agarwal equivalent time.</summary>
    Agarwal,

    /// <summary>Superposition time.</summary>
    Superposition,
}
