namespace Mimebex.Engineering.PTA.Diagnostics;

/// <summary>
/// Flow regime identified on a diagnostic plot.
/// </summary>
public enum FlowRegimeKind
{
    /// <summary>Early wellbore-storage period (unit slope on the log-log plot).</summary>
    WellboreStorage,

    /// <summary>Infinite-acting radial flow.</summary>
    InfiniteActingRadial,

    /// <summary>Linear flow.</summary>
    LinearFlow,

    /// <summary>Bilinear flow.</summary>
    BilinearFlow,
}
