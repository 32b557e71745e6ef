namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>The role of a phase in an equilibrium.</summary>
public enum PhaseKind
{
    Vapor,
    Liquid,
    Aqueous,
    /// <summary>A solid phase (ice, hydrate, wax).</summary>
    Solid,
    /// <summary>The overall mixture taken as one phase.</summary>
    Aggregate,
}
