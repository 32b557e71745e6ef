using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Flash;

/// <summary>The root branch a point equilibrium settled on.</summary>
public sealed record BranchedEquilibrium(PhaseEquilibrium Equilibrium, SaturationBranch Branch);
