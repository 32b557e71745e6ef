namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Beggs and Brill flow pattern classifications.
/// </summary>
public enum BeggsAndBrillFlowPattern
{
    /// <summary>Segregated flow.</summary>
    Segregated,
    /// <summary>Intermittent flow.</summary>
    Intermittent,
    /// <summary>Distributed flow.</summary>
    Distributed,
    /// <summary>Transition flow.</summary>
    Transition
}
