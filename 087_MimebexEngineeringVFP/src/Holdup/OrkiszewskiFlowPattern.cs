namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Orkiszewski flow pattern classifications.
/// </summary>
public enum OrkiszewskiFlowPattern
{
    /// <summary>Bubble flow.</summary>
    Bubble,
    /// <summary>Slug flow.</summary>
    Slug,
    /// <summary>Transition flow.</summary>
    Transition,
    /// <summary>Mist flow.</summary>
    Mist
}
