using System.Collections.Immutable;

using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// A solid assembly at one flash: the fluid-side equilibrium plus what the solid models
/// reported.
/// </summary>
/// <param name="Members">The solid models considered, with their margins.</param>
/// <param name="Water">The water phase, if any.</param>
/// <param name="Solid">The solid phase, if any.</param>
/// <param name="WaterSolid">The joint water solid, if any.</param>
/// <param name="Fluid">The vapor-liquid equilibrium the solids sit on.</param>
public sealed record SolidAssembly(
    ImmutableArray<SolidAssemblyMember> Members,
    WaterPhase? Water,
    SolidPhase? Solid,
    SolidPhase? WaterSolid,
    PhaseEquilibrium Fluid);

/// <summary>One solid model's row in a <see cref="SolidAssembly"/>.</summary>
public sealed record SolidAssemblyMember(string Form, double Margin, bool Stable);
