/*
 * Adapts a single-phase flow model to ILiftCurve by fixing the wellhead pressure, so each query
 * supplies only the rate.
 */
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;

namespace Mimebex.Engineering.Orchestration.Nodal;

public sealed class SinglePhaseLiftCurve : ILiftCurve
{
    private readonly ISinglePhaseFlowModel _model;
    private readonly Pressure _wellheadPressure;

    /// <summary>
    /// Only the model is null-checked; the wellhead pressure is stored as given.
    /// </summary>
    public SinglePhaseLiftCurve(ISinglePhaseFlowModel model, Pressure wellheadPressure)
    {
        ArgumentNullException.ThrowIfNull(model);
        _model = model;
        _wellheadPressure = wellheadPressure;
    }

    public Pressure RequiredInletPressure(FlowRate rate)
        => _model.InletPressure(_wellheadPressure, rate);
}
