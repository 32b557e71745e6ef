namespace Mimebex.Engineering.VFP.Holdup;

/// <summary>
/// Aziz flow pattern classifications.
/// </summary>
public enum AzizFlowPattern
{
    /// <summary>
    /// The underlying values follow declaration order, so changing the order changes any stored
    /// integers.
    /// </summary>
    Bubble,
    Slug,
    Transition,
    Mist
}
