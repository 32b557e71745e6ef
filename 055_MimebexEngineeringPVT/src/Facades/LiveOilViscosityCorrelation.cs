/*
 * Delegate type returning a viscosity from a solution ratio and a given dead-oil viscosity.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public delegate Viscosity LiveOilViscosityCorrelation(SolutionRelation rs, Viscosity deadOilViscosity);
