namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>Desired tearability of a stream.</summary>
public enum TearPreference
    {
    /// <summary>
    /// Automatic is zero, so an unset preference means automatic selection.
    /// </summary>
    Automatic = 0,

    Tear,

    NeverTear,
    }
