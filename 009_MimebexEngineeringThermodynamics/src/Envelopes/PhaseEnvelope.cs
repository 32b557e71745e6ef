/*
 * Builds a phase envelope for a mixture with a cubic equation of state by turning its settings
 * into fresh options on each Calculate call. These options are passed to a replaceable calculator,
 * so settings may change between calls.
 */
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Envelopes;

public class PhaseEnvelope(CubicEoS eos, Mixture mixture, ICriticalPointSolver criticalPointSolver)
{
    private readonly CubicEoS _eos = eos;
    private readonly Mixture _mixture = mixture;
    private readonly ICriticalPointSolver _criticalPointSolver = criticalPointSolver;

    public CubicEoS EoS => _eos;
    public Mixture Mixture => _mixture;
    public ICriticalPointSolver CriticalPointSolver => _criticalPointSolver;

    /// <summary>
    /// With the default of 100, the calculator is asked for 200 points, because Calculate doubles
    /// this value.
    /// </summary>
    public int NumberOfPoints { get; set; } = 100;
    public double Tmin { get; set; } = 100;
    public double Pmax { get; set; } = 2e7;

    public IPhaseEnvelopeCalculator Calculator { get; set; } = MichelsenEnvelopeCalculator.Default;

    public PhaseEnvelopeResult Calculate()
    {
        var options = new PhaseEnvelopeOptions
        {
            NumberOfPoints  = NumberOfPoints * 2,
            Pstart          = 100000,
            Pmax            = Pmax,
            Tmin            = Tmin,
            CriticalPointSolver = _criticalPointSolver
        };
        // The result comes entirely from the chosen calculator.
        return Calculator.Calculate(_eos, _mixture, options);
    }
}
