/*
 * Delegate type returning a viscosity from gas specific gravity, pressure and temperature, in that
 * order.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public delegate Viscosity GasViscosityCorrelation(
    GasSpecificGravity gasGravity,
    Pressure pressure,
    Temperature temperature);
