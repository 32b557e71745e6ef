/*
 * Delegate type returning a solution ratio from gas and API gravities, pressure and temperature.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public delegate SolutionRelation RsCorrelation(
    GasSpecificGravity gasGravity,
    ApiGravity apiGravity,
    Pressure pressure,
    Temperature temperature);
