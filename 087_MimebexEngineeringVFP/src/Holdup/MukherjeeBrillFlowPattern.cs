namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Mukherjee-Brill flow pattern classifications.
/// </summary>
public enum MukherjeeBrillFlowPattern
{
    /// <summary>
    /// Values come from declaration order; inserting or reordering members shifts their integers.
    /// </summary>
    Bubble,
    Slug,
    AnnularMist,
    Stratified
}
