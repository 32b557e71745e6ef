using Mimebex.Engineering.Thermodynamics.Eos;

namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// A mixture paired with the cubic EoS that models it, as resolved from an EosFluid.
/// </summary>
public readonly record struct EosFluidModel(Mixture Mixture, CubicEoS EoS);
