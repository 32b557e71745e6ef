namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Ansari flow pattern classifications.
/// </summary>
public enum AnsariFlowPattern
{
    /// <summary>Dispersed bubble flow.</summary>
    DispersedBubble,
    /// <summary>Bubble flow.</summary>
    Bubble,
    /// <summary>Slug flow.</summary>
    Slug,
    /// <summary>Annular flow.</summary>
    Annular
}
