namespace Mimebex.Engineering.EoR.Steam;

/// <summary>
/// Generic pass/caution/fail verdict for EOR screening cells.
/// </summary>
public enum ScreenVerdict
{
    /// <summary>
    /// Pass is zero, so a default-initialised verdict reads as Pass.
    /// </summary>
    Pass,
    Caution,
    Fail
}
