using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Envelopes.CriticalPoint;

/// <summary>
/// Kay's pseudo-critical point: the mixture's pseudo-critical temperature and pressure.
/// Available for every input at no cost. Its value is <b>not</b> the critical point of
/// any fluid; carrying it inside the same <see cref="CriticalPointResult"/> with the
/// pseudo-critical kind keeps the figure and its provenance together.
/// </summary>
public sealed class KaysCriticalPointSolver : ICriticalPointSolver
{
    /// <inheritdoc />
    public string Name => "Kay's Mixing Rules";

    /// <inheritdoc />
    public CriticalPointKind Kind => CriticalPointKind.PseudoCritical;

    /// <inheritdoc />
    public CriticalPointResult Calculate(CubicEoS eos, Mixture mixture)
        => new(
            mixture.PseudoCriticalTemperature,
            mixture.PseudoCriticalPressure,
            Kind,
            Vc: null,
            Converged: true,
            Iterations: 0,
            Method: Name);
}
