using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>
/// A vapour–liquid interfacial-tension correlation. The compositions and the component list are
/// matched by index and the molar densities are in mol/m³; the result is in N/m.
/// </summary>
public interface IInterfacialTensionModel
{
    string Name { get; }

    double Calculate(
        double[] liquidMoleFractions,
        double[] vaporMoleFractions,
        Component[] components,
        double liquidMolarDensity,
        double vaporMolarDensity);
}
