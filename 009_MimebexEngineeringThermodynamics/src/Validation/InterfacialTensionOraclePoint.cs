/*
 * Holds one interfacial-tension reference row: phase compositions, parachors, conditions, phase
 * molar densities, expected tension and its allowed relative tolerance.
 */
namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>
/// Record equality compares the array members by reference, not element by element.
/// </summary>
public sealed record InterfacialTensionOraclePoint(
    string Id,
    string Source,
    string SourceVersion,
    string Path,
    string[] ComponentNames,
    double[] LiquidZ,
    double[] VaporZ,
    double[] Parachors,
    bool UsesDatabaseParachors,
    double T,
    double P,
    double LiquidMolarDensity,
    double VaporMolarDensity,
    double Tension,
    double RelativeTolerance,
    string Notes);
