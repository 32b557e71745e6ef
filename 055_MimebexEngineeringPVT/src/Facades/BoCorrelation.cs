/*
 * Delegate type returning a volume factor from gas gravity, API gravity, Rs and temperature.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public delegate VolumeFactor BoCorrelation(GasSpecificGravity gasGravity, ApiGravity apiGravity, SolutionRelation rs, Temperature temperature);
