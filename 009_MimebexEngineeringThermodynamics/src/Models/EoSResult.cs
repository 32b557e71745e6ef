/*
 * Holds one equation-of-state result; Density is nullable, so it may be absent.
 */
namespace Mimebex.Engineering.Thermodynamics.Models;

public readonly record struct EoSResult(
    double T,
    double P,
    double Z,
    double MolarVolume,
    double? Density,
    double[] FugacityCoefficients,
    double[] Fugacities,
    string Phase);
