namespace Mimebex.Engineering.SF.Choke;

/// <summary>
/// Flow regime through a choke.
/// </summary>
public enum ChokeFlowRegime
{
    /// <summary>
    /// Critical (sonic) flow.
    /// </summary>
    Critical,
    /// <summary>
    /// Subcritical flow.
    /// </summary>
    Subcritical
}
