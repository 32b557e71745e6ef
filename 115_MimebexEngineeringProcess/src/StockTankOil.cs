namespace Mimebex.Engineering.Process;

/// <summary>
/// Properties of a flashed stock tank hydrocarbon.
/// </summary>
/// <param name="Density">The mass density, in kg/m³.</param>
/// <param name="VolumetricFlow">The volume per unit time, in m³/s.</param>
/// <param name="MolecularWeight">The molecular weight, in g/mol.</param>
/// <param name="MolarFlow">The molar rate, in mol/s.</param>
/// <param name="ApiGravity">The API gravity.</param>
/// <remarks>
/// Stock tank liquid is what remains after a reservoir fluid is flashed to ambient
/// conditions.
/// </remarks>
public sealed record StockTankOil(
    double Density,
    double VolumetricFlow,
    double MolecularWeight,
    double MolarFlow,
    double ApiGravity);
