namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// What a component stands for: a pure compound, a single-carbon-number (SCN) or multiple-carbon-number
/// (MCN, lumped) pseudo-component, or a dissolved ion.
/// </summary>
public enum ComponentKind
{
    Pure,
    SCN,
    MCN,
    Ion,
}
