/*
 * Delegate type returning a compressibility from bubble-point Rs, gas and API gravities, then
 * temperature before pressure.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public delegate Compressibility UndersaturatedOilCompressibilityCorrelation(SolutionRelation rsAtBubblePoint, GasSpecificGravity gasGravity, ApiGravity apiGravity, Temperature temperature, Pressure pressure);
