/*
 * Fits a straight line to specialized-plot points by ordinary least squares and holds the results
 * of a linear-flow analysis of oil production. The fit throws ArgumentException for mismatched,
 * short, degenerate or non-positive-slope data rather than returning a line. The other types are
 * immutable holders. One holds a fit with its slope, intercept, derived product and plotted
 * points, one holds a per-point record of times and normalized values, and one holds a summary
 * built on a fit.
 */
namespace Mimebex.Engineering.RTA;

internal readonly record struct LinearFlowLine(double Slope, double Intercept)
{
    internal static LinearFlowLine OrdinaryLeastSquares(
        IReadOnlyList<double> x, IReadOnlyList<double> y)
    {
        ArgumentNullException.ThrowIfNull(x);
        ArgumentNullException.ThrowIfNull(y);
        if (x.Count != y.Count)
            throw new ArgumentException(
                "Specialized-plot x and y must have the same length.");
        if (x.Count < 2)
            throw new ArgumentException(
                "Straight-line linear-flow analysis needs at least two samples.");

        // Closed-form sums, traced: x = {1, 2, 3} and y = {2, 4, 6} give sums 6, 12, 14 and 28.
        // The denominator is 3·14 − 6² = 6, the slope is (84 − 72)/6 = 2 and the intercept is (12
        // − 2·6)/3 = 0.
        var n = (double)x.Count;
        double sumX = 0, sumY = 0, sumXX = 0, sumXY = 0;
        for (int i = 0; i < x.Count; i++)
        {
            sumX += x[i]; sumY += y[i];
            sumXX += x[i] * x[i]; sumXY += x[i] * y[i];
        }

        // The denominator is n times the spread of x, so it is zero when every x is equal: x = {4,
        // 4} gives 2·32 − 8² = 0. The 1e-30 floor is absolute and is not scaled to the size of x.
        double denominator = n * sumXX - sumX * sumX;
        if (!double.IsFinite(denominator) || Math.Abs(denominator) < 1e-30)
            throw new ArgumentException(
                "Square-root superposition times are degenerate; the linear-flow " +
                "straight line is undefined.");

        double slope = (n * sumXY - sumX * sumY) / denominator;
        double intercept = (sumY - slope * sumX) / n;
        // Only a rising line is accepted; a flat or falling fit throws even when the data are
        // otherwise well conditioned.
        if (!double.IsFinite(slope) || slope <= 0)
            throw new ArgumentException(
                "Linear-flow slope of rate-normalized pressure versus sqrt(t) " +
                "must be positive.");
        if (!double.IsFinite(intercept))
            throw new ArgumentException("Linear-flow intercept is not finite.");
        return new LinearFlowLine(slope, intercept);
    }
}

public sealed class OilLinearFlowFit
{
    public double Slope { get; }
    public double Intercept { get; }
    public double FractureHalfLengthSqrtPermeability { get; }
    public IReadOnlyList<OilLinearFlowPoint> Points { get; }

    internal OilLinearFlowFit(double slope, double intercept,
        double fractureHalfLengthSqrtPermeability,
        IReadOnlyList<OilLinearFlowPoint> points)
    {
        Slope = slope;
        Intercept = intercept;
        FractureHalfLengthSqrtPermeability = fractureHalfLengthSqrtPermeability;
        Points = points;
    }
}

public readonly record struct OilLinearFlowPoint(
    double TimeDays,
    double LinearSuperpositionTimeDays,
    double SqrtLinearSuperpositionTime,
    double InverseNormalizedPressure,
    double NormalizedRate);

public sealed class OilLinearFlowSrv
{
    public OilLinearFlowFit LinearPortion { get; }
    public double EndOfLinearFlowDays { get; }

    public Mimebex.Engineering.Core.Measures.Length DistanceOfInvestigation { get; }

    public Mimebex.Engineering.Core.Measures.Length FractureHalfLength { get; }
    public double Permeability { get; }
    public double StimulatedReservoirVolume { get; }
    public double WaterSaturation { get; }
    public bool DepartureObserved { get; }
    public int OnLineCount { get; }

    internal OilLinearFlowSrv(
        OilLinearFlowFit linearPortion,
        double endOfLinearFlowDays,
        Mimebex.Engineering.Core.Measures.Length distanceOfInvestigation,
        Mimebex.Engineering.Core.Measures.Length fractureHalfLength,
        double permeability,
        double stimulatedReservoirVolume, double waterSaturation,
        bool departureObserved, int onLineCount)
    {
        LinearPortion = linearPortion;
        EndOfLinearFlowDays = endOfLinearFlowDays;
        DistanceOfInvestigation = distanceOfInvestigation;
        FractureHalfLength = fractureHalfLength;
        Permeability = permeability;
        StimulatedReservoirVolume = stimulatedReservoirVolume;
        WaterSaturation = waterSaturation;
        DepartureObserved = departureObserved;
        OnLineCount = onLineCount;
    }
}
