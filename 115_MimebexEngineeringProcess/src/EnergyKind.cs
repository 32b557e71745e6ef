namespace Mimebex.Engineering.Process;

/// <summary>
/// What an energy stream represents.
///
/// One type carries a duty and a shaft power, because a condenser and a compressor
/// emit the same kind of thing and should be wired the same way in a flowsheet.
/// </summary>
public enum EnergyKind
    {
    /// <summary>
    /// Heat is zero and therefore the default of an unset value.
    /// </summary>
    Heat = 0,

    Work = 1,
    }
