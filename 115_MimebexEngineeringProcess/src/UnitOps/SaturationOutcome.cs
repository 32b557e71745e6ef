namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// How a saturation temperature request concluded.
/// </summary>
public enum SaturationOutcome
{
    /// <summary>The stream was brought to saturation.</summary>
    Saturated = 0,

    /// <summary>The stream was already on the saturation line.</summary>
    AlreadySaturated,

    /// <summary>The fluid is undefined on the searched enthalpy scale.</summary>
    SaturationUndefined,
}
