namespace Mimebex.Engineering.Orchestration.Nodal;

using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// Inlet pressure required against an oil rate, by running a multiphase flow model down a tubing
/// string from a fixed wellhead pressure: the inlet pressure it needs there is what the tubing must
/// deliver at that rate.
///
/// <para>
/// <see cref="GasRateAt"/> and <see cref="LiquidRateAt"/> place points on the surface the model is
/// bivariate in, <c>InletPressure(WellheadPressure, LiquidRate, GasRate)</c>. Going from the oil rate to
/// the liquid and gas rates is <see cref="WellStream"/>'s job, and the model is left to work out its own
/// split under the pressures along the way.
/// </para>
///
/// <para>
/// Time-independent, because this library has no reason to pick a moment.
/// </para>
/// </summary>
public sealed class MultiPhaseLiftCurve : ILiftCurve
{
    private readonly IMultiPhaseFlowModel _model;
    private readonly Pressure _wellheadPressure;
    private readonly WellStream _stream;

    /// <summary>
    /// The wellhead pressure is taken as given and held for every rate. On the choked curve, by
    /// contrast, it follows the rate.
    /// </summary>
    public MultiPhaseLiftCurve(
        IMultiPhaseFlowModel model,
        Pressure wellheadPressure,
        SolutionRelation producingGasOilRatio,
        double waterCut = 0.0)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(producingGasOilRatio);
        // The gas-oil ratio and water cut are held twice: in the stream, which does the rate
        // conversions, and in the properties below, which only report them.
        this._stream = new WellStream(producingGasOilRatio, waterCut);

        this._model = model;
        this._wellheadPressure = wellheadPressure;
        this.ProducingGasOilRatio = producingGasOilRatio;
        this.WaterCut = waterCut;
    }

    /// <summary>
    /// The gas-oil ratio the reservoir makes.
    /// </summary>
    public SolutionRelation ProducingGasOilRatio { get; }

    /// <summary>
    /// The fraction passed at construction, zero by default.
    /// </summary>
    public double WaterCut { get; }

    /// <inheritdoc />
    public FlowRate GasRateAt(FlowRate oilRate) => _stream.GasRateAt(oilRate);

    /// <inheritdoc />
    public FlowRate LiquidRateAt(FlowRate oilRate) => _stream.LiquidRateAt(oilRate);

    /// <inheritdoc />
    public Pressure RequiredInletPressure(FlowRate oilRate)
        => _model.InletPressure(this._wellheadPressure, LiquidRateAt(oilRate), GasRateAt(oilRate));
}
