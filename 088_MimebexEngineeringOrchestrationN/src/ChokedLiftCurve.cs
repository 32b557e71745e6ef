namespace Mimebex.Engineering.Orchestration.Nodal;

using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.SF.Abstractions;
using Mimebex.Engineering.VFP.Abstractions;

/// <summary>
/// A lift curve that continues through a fixed choke.
///
/// <para>
/// <see cref="MultiPhaseLiftCurve"/> stops at the wellhead and answers what the tubing must deliver.
/// This one carries on through the choke, so that in combination with an inflow curve it names the
/// operating point — the rate and pressures a well holds on a fixed choke. It rests on two solved
/// quantities: the choke, which turns the rate into the wellhead pressure, and the tubing, which turns
/// that wellhead pressure and the rate into the inlet pressure. It adds no physics of its own.
/// </para>
///
/// <para>
/// The wellhead pressure is not fixed here as it is on <see cref="MultiPhaseLiftCurve"/>: it is whatever
/// the choke requires at the rate, so the inlet pressure is a function of the rate alone.
/// </para>
///
/// <para>
/// Time-independent, for the same reason as the tubing curve. There is no solver and no file in
/// here: this reads the models and finds nothing not already in them.
/// </para>
/// </summary>
public sealed class ChokedLiftCurve : ILiftCurve
{
    private readonly IMultiPhaseFlowModel _model;
    private readonly IChokeModel _choke;
    private readonly WellStream _stream;

    /// <summary>
    /// waterCut defaults to zero, a stream with no water. The stream is built once here, so every
    /// rate read off this curve shares one gas-liquid ratio.
    /// </summary>
    public ChokedLiftCurve(IMultiPhaseFlowModel model, IChokeModel choke, Length chokeDiameter,
        SolutionRelation producingGasOilRatio, double waterCut = 0.0)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(choke);
        // The diameter is checked once, here; every later evaluation reads it as given.
        LengthBounds.ChokeDiameter.Validate(chokeDiameter, nameof(chokeDiameter));

        _model = model;
        _choke = choke;
        this.ChokeDiameter = chokeDiameter;
        this._stream = new WellStream(producingGasOilRatio, waterCut);
    }

    /// <summary>The diameter of the choke, fixed at construction.</summary>
    public Length ChokeDiameter { get; }

    /// <summary>The choke between the tubing below and the line above.</summary>
    public IChokeModel ChokeModel => _choke;

    /// <summary>The stream flowing through the tubing and the choke.</summary>
    public WellStream Stream => _stream;

    /// <inheritdoc />
    public FlowRate LiquidRateAt(FlowRate oilRate) => _stream.LiquidRateAt(oilRate);

    /// <inheritdoc />
    public FlowRate GasRateAt(FlowRate oilRate) => _stream.GasRateAt(oilRate);

    /// <summary>The wellhead pressure the choke requires to pass this oil rate.</summary>
    /// <remarks>
    /// <para>
    /// The oil rate is turned into the liquid rate of this stream, and the choke is read there with the
    /// stream's gas-liquid ratio, in bbl/d, inches and scf per liquid barrel. The answer is in psi.
    /// </para>
    ///
    /// <para>
    /// A rate the choke model rejects, or one at which it answers a pressure that is not finite, is
    /// reported as an <see cref="ArgumentOutOfRangeException"/> on the oil rate.
    /// </para>
    /// </remarks>
    public Pressure RequiredWellheadPressure(FlowRate oilRate)
    {
        // The choke is read at the liquid rate, not the oil rate. With water in the stream the two
        // differ.
        FlowRate liquidRate = this.LiquidRateAt(oilRate);

        double pressure;
        // Only ArgumentException is caught, and that includes ArgumentOutOfRangeException. Any
        // other failure of the choke model passes through unchanged.
        try
        {
            pressure = _choke.WellheadPressure(
                liquidRate.BblPerD,
                ChokeDiameter.Inches,
                this._stream.GasLiquidRatioScfPerLiquidBbl);
        }
        catch (ArgumentException exception)
        {
            // The choke model has no wellhead pressure for this rate, so the curve does not exist there.
            throw new ArgumentOutOfRangeException(nameof(oilRate), oilRate.BblPerD,
                $"The choke does not pass this rate, so the curve does not exist there. {exception.Message}");
        }

        // NaN and infinity become the same exception as a rejected rate, so a caller handles one
        // kind of failure wherever the curve has no value.
        if (!double.IsFinite(pressure))
        {
            throw new ArgumentOutOfRangeException(nameof(oilRate), oilRate.BblPerD,
                "The choke returned a wellhead pressure that is not a number, so the curve does not exist at that rate.");
        }

        return Pressure.FromPsi(pressure);
    }

    /// <inheritdoc />
    /// <remarks>
    /// The tubing onward from the wellhead pressure the choke requires, at the liquid and gas rates of
    /// this stream.
    /// </remarks>
    public Pressure RequiredInletPressure(FlowRate oilRate)
    {
        // The wellhead pressure comes first because the tubing starts from it. A rate the choke
        // rejects throws before the tubing model is run.
        Pressure wellheadPressure = this.RequiredWellheadPressure(oilRate);

        return _model.InletPressure(wellheadPressure, LiquidRateAt(oilRate), GasRateAt(oilRate));
    }
}
