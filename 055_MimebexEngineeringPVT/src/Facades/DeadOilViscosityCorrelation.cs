/*
 * Delegate type returning a viscosity from API gravity and temperature only, with no pressure
 * input.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public delegate Viscosity DeadOilViscosityCorrelation(ApiGravity apiGravity, Temperature temperature);
