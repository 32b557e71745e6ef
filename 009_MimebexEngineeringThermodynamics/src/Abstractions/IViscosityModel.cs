using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>
/// A dynamic-viscosity correlation for one phase. T is in K, P in Pa, z and components are
/// matched by index and the molar density is in mol/m³; the result is in Pa·s.
/// </summary>
public interface IViscosityModel
{
    string Name { get; }

    double Calculate(double T, double P, double[] z, Component[] components, double molarDensity);
}
