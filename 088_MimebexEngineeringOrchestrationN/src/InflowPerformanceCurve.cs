namespace Mimebex.Engineering.Orchestration.Nodal;

using System;
using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.IPR;

/// <summary>
/// An inflow performance curve built from a reservoir pressure and a way of computing the rate at a
/// flowing pressure, for arbitrary inflow models — the ones in <see cref="InflowPerformance"/> or
/// another one.
///
/// <para>
/// Holds no solution to a model: the standard correlations stay pure functions in
/// <c>Mimebex.Engineering.IPR</c>, and this takes the function rather than the model's parameters so a
/// caller can pass one the library does not ship. <see cref="RateAt"/> returns zero at or
/// beyond reservoir pressure, and <see cref="MaximumRate"/> is read from the function at zero pressure.
/// </para>
///
/// <para>
/// Time-independent: the reservoir pressure is taken as given.
/// </para>
/// </summary>
public sealed class InflowPerformanceCurve : IInflowCurve
{
    private readonly Func<Pressure, double> _rateAtFlowingPressure;

    /// <summary>
    /// The function takes a flowing pressure and answers a rate in bbl/d. It is called once here,
    /// at zero pressure, so it must be defined there, and a failure surfaces at construction.
    /// </summary>
    public InflowPerformanceCurve(Pressure reservoirPressure, Func<Pressure, double> rateAtFlowingPressure)
    {
        ArgumentNullException.ThrowIfNull(rateAtFlowingPressure);
        // Zero and negative pressures throw. A positive pressure leaves a range of flowing
        // pressures below it for RateAt.
        if (reservoirPressure.Psi <= 0.0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(reservoirPressure),
                reservoirPressure.Psi,
                "The reservoir pressure must be above zero. " +
                $"Got: {reservoirPressure.Psi}");
        }

        this.ReservoirPressure = reservoirPressure;
        this._rateAtFlowingPressure = rateAtFlowingPressure;
        // Computed once and kept, so reading MaximumRate never calls the function again.
        this.MaximumRate = FlowRate.FromBblPerD(rateAtFlowingPressure(Pressure.FromPsi(0.0)));
    }

    /// <summary>A straight line inflow — <see cref="InflowPerformance.Rate"/>.</summary>
    public static InflowPerformanceCurve Linear(double productivityIndex, Pressure reservoirPressure)
        => new(reservoirPressure,
            pwf => InflowPerformance.Rate(productivityIndex, reservoirPressure.Psi, pwf.Psi));

    /// <summary>The generalized Vogel curve — <see cref="InflowPerformance.RateByGeneralizedVogel"/>, flat above the bubble point and Vogel-shaped below it.</summary>
    public static InflowPerformanceCurve GeneralizedVogel(
        double productivityIndex,
        Pressure reservoirPressure,
        Pressure bubblePointPressure)
        => new(reservoirPressure,
            pwf => InflowPerformance.RateByGeneralizedVogel(
                productivityIndex, reservoirPressure.Psi, pwf.Psi, bubblePointPressure.Psi));

    /// <inheritdoc />
    public Pressure ReservoirPressure { get; }

    /// <inheritdoc />
    /// <remarks>
    /// The rate the function gives at a flowing pressure of zero.
    /// </remarks>
    public FlowRate MaximumRate { get; }

    /// <inheritdoc />
    public FlowRate RateAt(Pressure flowingPressure)
    {
        // At or above reservoir pressure the function is not called at all, so it only ever sees
        // pressures below the reservoir pressure. With a 3000 psi reservoir, flowing pressures of
        // 3000 and 3500 psi both give zero.
        if (flowingPressure.Psi >= this.ReservoirPressure.Psi)
        {
            return FlowRate.FromBblPerD(0.0);
        }

        return FlowRate.FromBblPerD(this._rateAtFlowingPressure(flowingPressure));
    }
}
