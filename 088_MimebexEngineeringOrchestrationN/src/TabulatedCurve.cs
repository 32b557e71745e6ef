/*
 * A table of rate–pressure points that serves as either curve by linear interpolation. The
 * constructor needs at least two points with distinct rates. It keeps one copy sorted by rate and
 * one sorted by pressure. It decides once whether pressure is strictly monotonic in rate, which
 * RateAt requires; RequiredInletPressure works on any valid table. The two lookups treat
 * out-of-range input differently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.Orchestration.Nodal;

public sealed class TabulatedCurve : IInflowCurve, ILiftCurve
{

    /// <summary>
    /// Strictly ascending by rate; used for lift lookups and the rate bounds.
    /// </summary>
    private readonly (FlowRate Rate, Pressure Pressure)[] _byRate;

    /// <summary>
    /// Same points ordered by pressure, used for inflow lookups; for a valid inflow table this is
    /// rate order or its reverse.
    /// </summary>
    private readonly (FlowRate Rate, Pressure Pressure)[] _byPressure;

    /// <summary>
    /// Set by IsInflowTable; RateAt throws while it is false.
    /// </summary>
    private readonly bool _isInflowCurve;

    public TabulatedCurve(IEnumerable<(FlowRate Rate, Pressure Pressure)> points)
    {
        ArgumentNullException.ThrowIfNull(points);

        var materialised = points.ToArray();
        if (materialised.Length < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(points), materialised.Length,
                "A tabulated curve needs at least two points. Got: " + materialised.Length);
        }

        var byRate = materialised
            .OrderBy(static p => p.Rate.CubicMetresPerSecond)
            .ToArray();

        // After sorting, a neighbour that fails to rise can only have an equal rate, so duplicate
        // rates are rejected, with the rate reported in bbl/d.
        for (var index = 1; index < byRate.Length; index++)
        {
            if (byRate[index].Rate.CubicMetresPerSecond <= byRate[index - 1].Rate.CubicMetresPerSecond)
            {
                throw new ArgumentOutOfRangeException(nameof(points), byRate[index].Rate.BblPerD,
                    "Two points share a rate, so the table does not describe one curve. At: "
                        + byRate[index].Rate.BblPerD);
            }
        }

        _byRate = byRate;
        _byPressure = byRate.OrderBy(static p => p.Pressure.Psi).ToArray();
        _isInflowCurve = IsInflowTable(byRate);
    }

    public FlowRate MinimumRate => _byRate[0].Rate;

    public FlowRate MaximumRate => _byRate[^1].Rate;

    public Pressure MinimumPressure => _byPressure[0].Pressure;

    public Pressure MaximumPressure => _byPressure[^1].Pressure;

    public FlowRate RateAt(Pressure flowingPressure)
    {
        if (!_isInflowCurve)
        {
            throw new InvalidOperationException(
                "The table does not describe an inflow curve: its pressures do not fall or rise "
                + "monotonically with the rate, so a pressure does not name one rate.");
        }

        // Above the highest pressure the well gives zero rate. Below the lowest it throws, which
        // OperatingPointSolver records as a gap.
        if (flowingPressure.Psi > MaximumPressure.Psi)
        {
            return FlowRate.FromCubicMetresPerSecond(0d);
        }

        if (flowingPressure.Psi < MinimumPressure.Psi)
        {
            throw new ArgumentOutOfRangeException(nameof(flowingPressure), flowingPressure.Psi,
                "The pressure is below the lowest point of the table, which the table does not "
                    + "describe. The lowest point is at: " + MinimumPressure.Psi);
        }

        // Interpolates linearly in pressure. Example: points (0 m³/s, 3000 psi) and (0.01 m³/s,
        // 1000 psi) at 2000 psi give fraction 0.5 and 0.005 m³/s.
        var index = Bracket(_byPressure, flowingPressure.Psi, static p => p.Pressure.Psi);
        var (lowRate, lowPressure) = _byPressure[index];
        var (highRate, highPressure) = _byPressure[index + 1];

        var span = highPressure.Psi - lowPressure.Psi;
        // Zero span needs equal neighbouring pressures, which a table that passes IsInflowTable
        // cannot have.
        var fraction = span == 0d ? 0d : (flowingPressure.Psi - lowPressure.Psi) / span;

        return FlowRate.FromCubicMetresPerSecond(
            lowRate.CubicMetresPerSecond
                + fraction * (highRate.CubicMetresPerSecond - lowRate.CubicMetresPerSecond));
    }

    public Pressure RequiredInletPressure(FlowRate rate)
    {
        var value = rate.CubicMetresPerSecond;
        // Rates outside the inclusive table range throw, unlike RateAt, which returns zero above
        // its range.
        if (value < MinimumRate.CubicMetresPerSecond || value > MaximumRate.CubicMetresPerSecond)
        {
            throw new ArgumentOutOfRangeException(nameof(rate), rate.BblPerD,
                "The rate is outside the range the table covers, which the table does not "
                    + "describe. The table runs from " + MinimumRate.BblPerD + " to "
                    + MaximumRate.BblPerD + " bbl/d.");
        }

        var index = Bracket(_byRate, value, static p => p.Rate.CubicMetresPerSecond);
        var (lowRate, lowPressure) = _byRate[index];
        var (highRate, highPressure) = _byRate[index + 1];

        var span = highRate.CubicMetresPerSecond - lowRate.CubicMetresPerSecond;
        var fraction = span == 0d ? 0d : (value - lowRate.CubicMetresPerSecond) / span;

        return Pressure.FromPsi(
            lowPressure.Psi + fraction * (highPressure.Psi - lowPressure.Psi));
    }

    /// <summary>
    /// The direction comes from the first and last points; any step against it, or any flat step,
    /// fails.
    /// </summary>
    private static bool IsInflowTable((FlowRate Rate, Pressure Pressure)[] byRate)
    {
        var rising = byRate[^1].Pressure.Psi > byRate[0].Pressure.Psi;

        for (var index = 1; index < byRate.Length; index++)
        {
            var step = byRate[index].Pressure.Psi - byRate[index - 1].Pressure.Psi;

            if (rising && step < 0d)
            {
                return false;
            }

            if (!rising && step > 0d)
            {
                return false;
            }

            if (step == 0d)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the first segment that holds the value inclusively, so at a shared point the lower
    /// segment wins; the last segment is the fallback.
    /// </summary>
    private static int Bracket<T>(IReadOnlyList<T> points, double value, Func<T, double> coordinate)
    {
        for (var index = 0; index < points.Count - 1; index++)
        {
            var low = coordinate(points[index]);
            var high = coordinate(points[index + 1]);

            if (value >= low && value <= high)
            {
                return index;
            }
        }

        return points.Count - 2;
    }
}
