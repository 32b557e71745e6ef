/*
 * Delegate type returning a viscosity from a pressure, the bubble-point pressure and the viscosity
 * there.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.PVT.Facades;

public delegate Viscosity UndersaturatedOilViscosityCorrelation(Pressure pressure, Pressure bubblePoint, Viscosity viscosityAtBubblePoint);
