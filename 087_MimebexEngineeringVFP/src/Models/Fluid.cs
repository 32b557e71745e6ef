using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.VFP.Models;

/// <summary>
/// Fluid properties at pipe conditions. Being a record, two states with equal property values
/// compare equal and hash alike, so they can serve as lookup keys.
/// </summary>
public record VfpFluidState(
    Density           GasDensity,
    Viscosity         GasViscosity,
    Density           LiquidDensity,
    Viscosity         LiquidViscosity,
    InterfacialTension SurfaceTension,
    VolumeFactor      OilFVF,
    VolumeFactor      GasFVF,
    SolutionRelation  SolutionGOR
) {}

/// <summary>Target unit-system value types for <see cref="VfpFluidState"/>; all stored as numeric values in the respective unit.</summary>
internal readonly record struct FluidValues(
    double LiquidDensityLbPerFt3,
    double GasDensityLbPerFt3,
    double LiquidViscosityCP,
    double GasViscosityCP,
    double SurfaceTensionDynesPerCm);
