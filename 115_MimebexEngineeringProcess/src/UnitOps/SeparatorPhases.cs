namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>How separated liquid is treated: one stream, or split into heavy and light liquid.</summary>
public enum SeparatorPhases
{
    /// <summary>
    /// TwoPhase is zero, so an unset value keeps the liquid as one stream.
    /// </summary>
    TwoPhase = 0,

    /// <summary>The liquid is split into heavy and light.</summary>
    ThreePhase,
}
