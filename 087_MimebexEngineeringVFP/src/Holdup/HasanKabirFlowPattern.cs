namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Hasan-Kabir flow pattern classifications.
/// </summary>
public enum HasanKabirFlowPattern
{
    /// <summary>
    /// The members have no explicit values, so reordering them changes their underlying integers.
    /// </summary>
    Bubble,
    DispersedBubble,
    Slug,
    Churn,
    Annular
}
