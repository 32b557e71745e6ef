/*
 * For a given bottomhole pressure, reads the inflow rate, splits it into liquid and gas with a
 * WellStream, and asks a multiphase flow model for the outlet pressure, returning the rate with
 * that wellhead pressure. The stream is built once in the constructor from the gas–oil ratio and
 * water cut, so an invalid water cut fails there.
 */
using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;

namespace Mimebex.Engineering.Orchestration.Nodal;

public sealed class WellheadPerformanceCurve
{
    private readonly IInflowCurve _inflow;
    private readonly IMultiPhaseFlowModel _model;
    private readonly WellStream _stream;

    public WellheadPerformanceCurve(
        IInflowCurve inflow,
        IMultiPhaseFlowModel model,
        SolutionRelation producingGasOilRatio,
        double waterCut = 0d)
    {
        ArgumentNullException.ThrowIfNull(inflow);
        ArgumentNullException.ThrowIfNull(model);

        _inflow = inflow;
        _model = model;
        _stream = new WellStream(producingGasOilRatio, waterCut);
    }

    public WellStream Stream => _stream;

    public Point Sample(Pressure flowingBottomholePressure)
    {
        var rate = _inflow.RateAt(flowingBottomholePressure);
        // Any non-positive rate throws. With a TabulatedCurve inflow, pressures above its highest
        // point return zero and so throw here.
        if (rate.BblPerD <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(flowingBottomholePressure),
                flowingBottomholePressure.Psi,
                "The well does not flow at this pressure, so the curve does not exist there.");
        }

        var wellhead = _model.OutletPressure(
            flowingBottomholePressure,
            _stream.LiquidRateAt(rate),
            _stream.GasRateAt(rate));

        return new Point(rate, wellhead);
    }

    public sealed record Point
    {
        public Point(FlowRate rate, Pressure wellheadPressure)
        {
            Rate = rate;
            WellheadPressure = wellheadPressure;
        }

        public FlowRate Rate { get; }

        public Pressure WellheadPressure { get; }
    }
}
