using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos;

/// <summary>
/// A phase model a <see cref="State"/> reads its properties from: the volumetric properties,
/// fugacity coefficients and departures of a mixture on one density root, and the ideal-gas
/// enthalpy and entropy the departures are added to. T in K, P in Pa, molar quantities in SI.
/// </summary>
internal interface IPhaseModel
{
    double Z(double T, double P, Mixture mixture, Phase phase);

    double MolarVolume(double T, double P, Mixture mixture, Phase phase);

    double[] FugacityCoefficient(double T, double P, Mixture mixture, Phase phase);

    /// <summary>h − h⁰ at (T, P), in J/mol.</summary>
    double EnthalpyDeparture(double T, double P, Mixture mixture, Phase phase);

    /// <summary>s − s⁰ at (T, P), in J/(mol·K).</summary>
    double EntropyDeparture(double T, double P, Mixture mixture, Phase phase);

    double EnthalpyIdealGas(double T, Mixture mixture);

    double EntropyIdealGas(double T, double P, Mixture mixture);

    /// <summary>The caloric and P-v-T derivative properties on the phase's root, evaluated together.</summary>
    DerivedPhaseProperties EvaluateDerived(double T, double P, Mixture mixture, Phase phase);
}
