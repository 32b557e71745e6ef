using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.PTA.Gas;

/// <summary>
/// One gas PVT evaluation: viscosity (cP) and gas compressibility factor z at an absolute
/// pressure (psi). The pseudopressure integrand <c>2p/(μz)</c> is exactly this triple,
/// so no separate gradient field is carried.
/// </summary>
/// <param name="Pressure">Absolute reservoir pressure, psi.</param>
/// <param name="Viscosity">Viscosity, cP.</param>
/// <param name="ZFactor">Gas compressibility factor (dimensionless).</param>
public readonly record struct GasPvtPoint(double Pressure, double Viscosity, double ZFactor);

/// <summary>
/// A callable, pressure-dependent gas PVT surface: point viscosity and z-factor at a
/// pressure. Built either from a per-pressure evaluator or from a piecewise-linear table.
/// </summary>
public sealed class GasPvtSurface
{
    private readonly Func<double, GasPvtPoint> _at;
    /// <summary>
    /// Both stay null for evaluator-backed surfaces, which skips the range check in At. Both are
    /// set for tables.
    /// </summary>
    private readonly double? _tableMin;
    private readonly double? _tableMax;

    private GasPvtSurface(Func<double, GasPvtPoint> at, double? tableMin, double? tableMax)
    {
        _at = at;
        _tableMin = tableMin;
        _tableMax = tableMax;
    }

    /// <summary>Wraps a callable evaluator. Each evaluated point is validated: finite pressure,
    /// and pressure, viscosity and z-factor within their bounds.</summary>
    public static GasPvtSurface FromEvaluator(Func<double, GasPvtPoint> evaluate)
    {
        ArgumentNullException.ThrowIfNull(evaluate);
        return new GasPvtSurface(
            p => ValidatePoint(evaluate(p)),
            tableMin: null,
            tableMax: null);
    }

    /// <summary>
    /// Builds a one-time piecewise-linear table: strictly increasing pressures and linear
    /// interpolation along the pressure column. An exact table-end evaluation is accepted;
    /// queries outside the table range throw.
    /// </summary>
    public static GasPvtSurface FromTable(IReadOnlyList<double> pressure, IReadOnlyList<double> viscosity, IReadOnlyList<double> zFactor)
    {
        ArgumentNullException.ThrowIfNull(pressure);
        ArgumentNullException.ThrowIfNull(viscosity);
        ArgumentNullException.ThrowIfNull(zFactor);

        if (pressure.Count < 2)
        {
            throw new ArgumentException("A gas PVT table needs at least two pressure points.", nameof(pressure));
        }

        if (viscosity.Count != pressure.Count || zFactor.Count != pressure.Count)
        {
            throw new ArgumentException("Pressure, viscosity, and z-factor columns must have the same length.");
        }

        // The columns are copied, so later changes to the caller's lists do not alter the surface.
        var p = new double[pressure.Count];
        var mu = new double[pressure.Count];
        var z = new double[pressure.Count];

        for (var i = 0; i < pressure.Count; i++)
        {
            var point = ValidatePoint(new GasPvtPoint(pressure[i], viscosity[i], zFactor[i]));

            // Requiring strictly increasing pressures rejects duplicates. This keeps the
            // interpolation denominator p[i] − p[i−1] nonzero.
            if (i > 0 && !(point.Pressure > p[i - 1]))
            {
                throw new ArgumentOutOfRangeException(nameof(pressure), point.Pressure, "Gas PVT table pressures must be strictly increasing.");
            }

            p[i] = point.Pressure;
            mu[i] = point.Viscosity;
            z[i] = point.ZFactor;
        }

        return new GasPvtSurface(
            query => Interpolate(p, mu, z, query),
            tableMin: p[0],
            tableMax: p[^1]);
    }

    /// <summary>
    /// The full triple at an absolute pressure (psi). Table-backed surfaces accept
    /// exact end pressures and reject queries outside the table.
    /// </summary>
    public GasPvtPoint At(double pressure)
    {
        PtaFluidBounds.Pressure.Validate(pressure, nameof(pressure));

        if (_tableMin is { } minimum && _tableMax is { } maximum && (pressure < minimum || pressure > maximum))
        {
            throw new ArgumentOutOfRangeException(nameof(pressure), pressure, $"Pressure {pressure} psi is outside the gas PVT table [{minimum}, {maximum}] psi.");
        }

        return _at(pressure);
    }

    public double Viscosity(double pressure) => At(pressure).Viscosity;

    public double ZFactor(double pressure) => At(pressure).ZFactor;

    internal static GasPvtPoint ValidatePoint(GasPvtPoint point)
    {
        // Finiteness is tested first, so a NaN or infinite pressure gets this message rather than
        // a bounds message.
        if (!double.IsFinite(point.Pressure))
        {
            throw new ArgumentOutOfRangeException(nameof(point.Pressure), point.Pressure, "Gas PVT pressure must be finite.");
        }

        PtaFluidBounds.Pressure.Validate(point.Pressure, "point.Pressure");
        PtaFluidBounds.Viscosity.Validate(point.Viscosity, "point.Viscosity");
        ZFactorBounds.Gas.Validate(point.ZFactor, "point.ZFactor");

        return point;
    }

    private static GasPvtPoint Interpolate(double[] p, double[] mu, double[] z, double query)
    {
        PtaFluidBounds.Pressure.Validate(query, nameof(query));

        if (query < p[0] || query > p[^1])
        {
            throw new ArgumentOutOfRangeException(nameof(query), query, $"Pressure {query} psi is outside the gas PVT table [{p[0]}, {p[^1]}] psi.");
        }

        // Exact end queries return the stored node, so the scan below only runs for p[0] < query <
        // p[^1].
        if (query == p[0])
        {
            return new GasPvtPoint(p[0], mu[0], z[0]);
        }

        if (query == p[^1])
        {
            return new GasPvtPoint(p[^1], mu[^1], z[^1]);
        }

        // First index whose abscissa is >= query; p[i-1] < query <= p[i].
        var i = 1;
        // This is a linear scan. Because query lies strictly between the ends, it stops with 1 ≤ i
        // ≤ p.Length − 1.
        while (i < p.Length && p[i] < query)
        {
            i++;
        }

        // Example: p = {1000, 2000}, mu = {0.010, 0.020} and query 1500 give fraction 0.5 and μ =
        // 0.015 cP. The returned point carries the query pressure, not a node pressure.
        var fraction = (query - p[i - 1]) / (p[i] - p[i - 1]);
        return new GasPvtPoint(
            query,
            mu[i - 1] + (fraction * (mu[i] - mu[i - 1])),
            z[i - 1] + (fraction * (z[i] - z[i - 1])));
    }
}
