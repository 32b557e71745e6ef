namespace Mimebex.Engineering.Thermodynamics.Helmholtz;

/// <summary>
/// The ideal-gas part a Helmholtz model carries itself, composition-weighted over the pure
/// fluids: the molar heat capacity, and the enthalpy and entropy referenced to 298.15 K, without
/// the mixing or pressure terms.
/// </summary>
public interface IIdealGasModel
{
    double IdealGasHeatCapacity(double T, ReadOnlySpan<double> x);

    double IdealGasEnthalpy(double T, ReadOnlySpan<double> x);

    double IdealGasEntropy(double T, ReadOnlySpan<double> x);
}
