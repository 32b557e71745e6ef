using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>
/// A flash kernel for system APIs: the component constants, the TP flash (with derivatives) and
/// the phase viscosity.
/// </summary>
public interface IFlashKernel
{
    int ComponentCount { get; }

    IReadOnlyList<double> CriticalTemperatures { get; }

    IReadOnlyList<double> CriticalPressures { get; }

    IReadOnlyList<double> AcentricFactors { get; }

    IReadOnlyList<double> MolecularWeights { get; }

    IViscosityModel ViscosityModel { get; }

    PhaseEquilibrium Flash(double T, double P, double[] z);

    FlashWithDerivativesResult FlashWithDerivatives(double T, double P, double[] z);

    double PhaseViscosity(double T, double P, double[] composition, double molarDensity, Phase phase);

    double PhaseViscosityFromState(State state);
}
