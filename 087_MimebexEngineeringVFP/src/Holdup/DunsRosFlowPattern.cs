namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Duns and Ros flow pattern classifications.
/// </summary>
public enum DunsRosFlowPattern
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
