using Mimebex.Engineering.Thermodynamics.Envelopes.CriticalPoint;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>A method that finds the critical point of a mixture on a cubic equation of state.</summary>
public interface ICriticalPointSolver
{
    string Name { get; }

    /// <summary>What kind of critical point this method returns.</summary>
    CriticalPointKind Kind { get; }

    CriticalPointResult Calculate(CubicEoS eos, Mixture mixture);
}
