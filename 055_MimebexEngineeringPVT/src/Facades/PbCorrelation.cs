/*
 * Delegate type returning a pressure from gas gravity, API gravity, Rs and temperature.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public delegate Pressure PbCorrelation(GasSpecificGravity gasGravity, ApiGravity apiGravity, SolutionRelation rs, Temperature temperature);
