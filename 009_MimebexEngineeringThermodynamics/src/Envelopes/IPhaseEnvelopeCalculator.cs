using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Envelopes;

/// <summary>A method that computes the phase envelope of a mixture on a cubic equation of state.</summary>
public interface IPhaseEnvelopeCalculator
{
    string Name { get; }

    PhaseEnvelopeResult Calculate(CubicEoS eos, Mixture mixture, PhaseEnvelopeOptions options);
}
