namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The outcome of one performed heat exchange: what happened, and the figures the exchanger worked out on
/// its way to it. Reading the thermodynamics off the two outlets would only ever show the outlets; this
/// report says what the duty is, how tight the pinch came out, and whether either stream changed phase --
/// the numbers an exchanger is actually sized and reviewed by.
/// </summary>
/// <remarks>
/// <see cref="Lmtd"/> and <see cref="IntegratedUa"/> are the two sizing figures: the mean driving force of
/// the countercurrent exchange, and the conductance the segmented solve found it needed. Both read
/// <c>null</c> where the exchange does not define them.
/// </remarks>
public sealed record HeatExchangerReport : UnitReport
{
    /// <summary>
    /// How the two streams exchanged heat.
    /// </summary>
    /// <param name="result"> The outcome of the step. </param>
    /// <param name="duty"> The heat transferred across the walls, <c>[W]</c>. </param>
    /// <param name="hotInletApproach">
    /// The temperature difference at the hot inlet, <c>hotIn - coldOut</c>, in kelvin.
    /// </param> 
    /// <param name="hotOutletApproach">
    /// The temperature difference at the hot OUTLET, <c>hotOut - coldIn</c>, in kelvin.
    /// </param>
    /// <param name="minimumApproach">
    /// The tightest temperature difference anywhere along the exchange, in kelvin.
    /// </param>
    /// <param name="phaseChange">
    /// Whether either stream turned over from one phase to another somewhere in the exchange.
    /// </param>
    /// <param name="zones">
    /// The number of segments the exchange was solved in.
    /// </param>
    /// <param name="lmtd">
    /// The log mean temperature difference of the countercurrent exchange, in kelvin.
    /// </param>
    /// <param name="integratedUa">
    /// The conductance the segmented solve found the exchange needs, <c>[W/K]</c>.
    /// </param>
    public HeatExchangerReport(UnitResult result, double duty, double hotInletApproach, double hotOutletApproach, 
                               double minimumApproach, bool phaseChange, int zones, double? lmtd, double? integratedUa) : base(result)
    {
        // Values are stored as given, with no range check, so a negative approach or a zero zone
        // count passes through unchanged.
        Duty = duty;
        HotInletApproach = hotInletApproach;
        HotOutletApproach = hotOutletApproach;
        MinimumApproach = minimumApproach;
        PhaseChange = phaseChange;
        Zones = zones;
        Lmtd = lmtd;
        IntegratedUa = integratedUa;
    }

    /// <summary>
    /// The heat transferred across the walls, out of the hot stream and into the cold one, in watts.
    /// </summary>
    public double Duty { get; }

    /// <summary>
    /// The temperature difference at the hot inlet, <c>hotIn - coldOut</c>, in kelvin.
    /// </summary>
    public double HotInletApproach { get; }
    /// <summary>
    /// hotOut - coldIn; with HotInletApproach these are the two end differences of the
    /// countercurrent exchange.
    /// </summary>
    public double HotOutletApproach { get; }
    /// <summary>
    /// Covers the interior as well as both ends, so it can sit below both end approaches, for
    /// example where a stream changes phase partway along.
    /// </summary>
    public double MinimumApproach { get; }
    public bool PhaseChange { get; }
    public int Zones { get; }
    public double? Lmtd { get; }
    /// <summary>
    /// Nullable like Lmtd; a consumer must check for a value before sizing from it.
    /// </summary>
    public double? IntegratedUa { get; }
}
