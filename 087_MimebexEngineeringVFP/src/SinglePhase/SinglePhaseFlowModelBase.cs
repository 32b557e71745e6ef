using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Friction;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.SinglePhase;

/// <summary>
/// Provides a base abstraction for single-phase pipe flow models by supplying pipe geometry and
/// a common Reynolds number/friction factor workflow.
/// </summary>
/// <remarks>
/// <strong>SPE VFP 540 Methodology:</strong> Derived classes must compute the Reynolds number using
/// the formulation specified for their respective phase (liquid vs gas) and then call
/// <see cref="CalculateFrictionFactor(ReynoldsNumber)"/> to obtain the Fanning friction factor.
/// Pressure drop calculations are then performed as described in SPE VFP 540 monograph.
/// </remarks>
public abstract class SinglePhaseFlowModelBase : ISinglePhaseFlowModel
{
    /// <summary>
    /// PipeFlowCompressible also keeps a ThermoPipe reference to this same object.
    /// </summary>
    protected readonly Models.Pipe _pipe;
    protected readonly ISinglePhaseFrictionFactorCalculator _frictionCalculator;

    protected SinglePhaseFlowModelBase(Models.Pipe pipe, ISinglePhaseFrictionFactorCalculator? frictionCalculator = null)
    {
        _pipe = pipe;
        // Chen's correlation is used when no calculator is given, so derived classes passing null
        // get the same default.
        _frictionCalculator = frictionCalculator ?? new ChenFrictionFactorCalculator();
    }

    /// <summary>
    /// Compute the Reynolds number for the supplied volumetric rate using the model's phase-specific
    /// SPE VFP 540 correlation.
    /// </summary>
    /// <param name="flowRate">Flow rate in the same units expected by the derived Reynolds number equation.</param>
    /// <returns>Dimensionless Reynolds number.</returns>
    protected abstract ReynoldsNumber CalculateReynoldsNumber(FlowRate flowRate);

    /// <summary>
    /// Calculate the friction factor for the given Reynolds number using the configured calculator,
    /// Chen's correlation by default.
    /// </summary>
    /// <param name="reynoldsNumber">Reynolds number (dimensionless).</param>
    /// <returns>Fanning friction factor.</returns>
    protected FrictionFactor CalculateFrictionFactor(ReynoldsNumber reynoldsNumber)
    {
        // Roughness always comes from the pipe given at construction, never from the caller.
        return _frictionCalculator.Calculate(reynoldsNumber, _pipe.Roughness);
    }

    public abstract Pressure OutletPressure(Pressure inletPressure, FlowRate flowRate);

    public abstract Pressure InletPressure(Pressure outletPressure, FlowRate flowRate);
}
