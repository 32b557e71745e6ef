/*
 * Delegate type returning a gas compressibility factor from gas specific gravity, pressure and
 * temperature.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public delegate GasCompressibilityFactor ZFactorCorrelation(GasSpecificGravity gasGravity, Pressure pressure, Temperature temperature);
