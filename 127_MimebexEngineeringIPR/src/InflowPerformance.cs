namespace Mimebex.Engineering.IPR;

using static System.Math;
using Mimebex.Engineering.Core.Validation;

/// <summary>
/// All rates are STB/d, or MSCF/d (thousand standard cubic feet per day) for respective gas rates, unless otherwise specified
/// </summary>
public static class InflowPerformance
{
    /// <summary>
    /// The Fetkovich method converts the field backpressure test from flow rates in STB/d to MSCF/d versus pressure difference of (Pe2-Pwf2) psi^2
    /// </summary>
    /// <param name="C">STB/(d.psia^(2n))</param>
    /// <param name="Pr">psia</param>
    /// <param name="Pwf">psia</param>
    /// <returns>STB/d (oil), MSCF/d (gas)</returns>
    public static double RateByFetkovich(double C, double n, double Pr, double Pwf)
    {
        ProductionBounds.PerformanceCoefficient.Validate(C, nameof(C));
        ProductionBounds.FlowExponent.Validate(n, nameof(n));
        PtaFluidBounds.PositivePressure.Validate(Pr, nameof(Pr));
        PtaFluidBounds.Pressure.Validate(Pwf, nameof(Pwf));

        // Keeps Pr² − Pwf² non-negative. Pow of a negative base with a fractional n returns NaN.
        if (Pwf > Pr)
        {
            throw new ArgumentOutOfRangeException(nameof(Pwf), Pwf,
                $"Flowing pressure ({Pwf}) cannot exceed reservoir pressure ({Pr})");
        }

        var pressureDifference = Pr * Pr - Pwf * Pwf;
        var result = C * Pow(pressureDifference, n);
        ProductionBounds.FlowRate.Validate(result, nameof(result));
        return result;
    }

    /// <param name="C">STB/(d.psia^(2n))</param>
    /// <param name="Pr">psia</param>
    /// <returns>STB/d (oil), MSCF/d (gas)</returns>
    public static double MaxRateByFetkovich(double C, double n, double Pr)
    {
        ProductionBounds.PerformanceCoefficient.Validate(C, nameof(C));
        ProductionBounds.FlowExponent.Validate(n, nameof(n));
        PtaFluidBounds.PositivePressure.Validate(Pr, nameof(Pr));
        // Same result as RateByFetkovich with Pwf = 0.
        var result = C * Pow(Pr * Pr, n);
        ProductionBounds.FlowRate.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// The Klins' method
    /// </summary>
    /// <param name="QoMax">STB/d</param>
    /// <param name="Pr">psig</param>
    /// <param name="Pb">psig</param>
    /// <param name="Pwf">psig</param>
    /// <returns>STB/d</returns>
    public static double RateByKlins(double QoMax, double Pr, double Pb, double Pwf)
    {
        ProductionBounds.FlowRatePositive.Validate(QoMax, nameof(QoMax));
        PtaFluidBounds.PositivePressure.Validate(Pr, nameof(Pr));
        PtaFluidBounds.PositivePressure.Validate(Pb, nameof(Pb));
        PtaFluidBounds.Pressure.Validate(Pwf, nameof(Pwf));
        if (Pwf > Pr)
        {
            throw new ArgumentOutOfRangeException(nameof(Pwf), Pwf,
                $"Flowing pressure ({Pwf}) cannot exceed reservoir pressure ({Pr})");
        }

        var exponent = KlinsExponent(Pr, Pb);
        var ratio = Pwf / Pr;
        // Equals QoMax at Pwf = 0 and exactly 0 at Pwf = Pr, because 0.295 + 0.705 = 1.
        var normalizedProduction = 1.0 - 0.295 * ratio - 0.705 * Pow(ratio, exponent);
        var result = QoMax * normalizedProduction;
        ProductionBounds.FlowRate.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Equation 15 from the Klins' paper
    /// </summary>
    /// <param name="Pr">psig</param>
    /// <param name="Pb">psig</param>
    public static double KlinsExponent(double Pr, double Pb)
    {
        PtaFluidBounds.PositivePressure.Validate(Pr, nameof(Pr));
        PtaFluidBounds.PositivePressure.Validate(Pb, nameof(Pb));
        // Example: Pr = Pb = 2000 psig gives (0.28 + 0.72)·(1.24 + 2.0) = 3.24. Pressures are in
        // psig, so passing psia values shifts the result.
        return (0.28 + 0.72 * (Pr / Pb)) * (1.24 + 0.001 * Pb);
    }

    /// <summary>
    /// Assumes an *undersaturated* reservoir
    /// </summary>
    /// <param name="J">STB/d/psi</param>
    /// <param name="iPressure">psia</param>
    /// <param name="Pwf">psia</param>
    public static double Rate(double J, double iPressure, double Pwf)
    {
        PtaFluidBounds.PositivePressure.Validate(iPressure, nameof(iPressure));
        PtaFluidBounds.Pressure.Validate(Pwf, nameof(Pwf));
        var drawDown = iPressure - Pwf;
        // Rejects Pwf above the reservoir pressure. J itself is not bound-checked here.
        if (drawDown < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(drawDown), drawDown, "drawDown must be >= 0");
        }

        var result = J * drawDown;
        ProductionBounds.FlowRate.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Saturated or bubble point reservoir
    /// </summary>
    /// <param name="productivityIndex">STB/d/psi</param>
    /// <param name="iPressure">psia</param>
    /// <param name="bottomholeFlowingPressure">psia</param>
    private static double RateByVogel(
        double productivityIndex,
        double iPressure,
        double bottomholeFlowingPressure)
    {
        PtaFluidBounds.PositivePressure.Validate(iPressure, nameof(iPressure));
        PtaFluidBounds.Pressure.Validate(bottomholeFlowingPressure, nameof(bottomholeFlowingPressure));
        ProductionBounds.ProductivityIndex.Validate(productivityIndex, nameof(productivityIndex));
        var drawDown = iPressure - bottomholeFlowingPressure;
        if (drawDown < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(drawDown), drawDown, "drawDown must be >= 0");
        }

        // Qmax = J·p/1.8. The Vogel slope at Pwf = p is Qmax·(0.2 + 1.6)/p = 1.8·Qmax/p, so the
        // factor 5/9 makes that slope equal J. Example: J=1, p=1800 gives Qmax = 1000 STB/d.
        var Q_max = 5.0 / 9.0 * productivityIndex * iPressure;
        var lhsRatio = bottomholeFlowingPressure / iPressure;
        var result = Q_max * (1.0 - 0.2 * lhsRatio - 0.8 * lhsRatio * lhsRatio);
        ProductionBounds.FlowRate.Validate(result, nameof(result));
        return result;
    }

    /// <summary>
    /// Equations 4 and 5 in "Well Performance Forecasting by Trial and Error Procedure" by Jayasekera and Goricnik
    /// </summary>
    /// <param name="J">STB/d/psi</param>
    /// <param name="iPressure">psia</param>
    /// <param name="Pb">psia</param>
    public static double RateByGeneralizedVogel(
        double J,
        double iPressure,
        double Pwf,
        double Pb)
    {
        double result;
        // Three regions. If iPressure is at or below Pb, Vogel applies from iPressure. If Pwf is
        // at or above Pb, the relation is a straight line. Otherwise the straight line runs down
        // to Pb and Vogel applies below it.
        if (iPressure <= Pb)
        {
            result = RateByVogel(J, iPressure, Pwf);
        }
        else if (Pwf >= Pb)
        {
            result = J * (iPressure - Pwf);
        }
        else
        {
            var q1 = J * (iPressure - Pb);
            var q2 = RateByVogel(J, Pb, Pwf);
            // At Pwf = Pb, q2 is 0 (1 − 0.2 − 0.8), and q2's slope at Pb equals J. The composite
            // curve is therefore continuous in both value and slope.
            result = q1 + q2;
        }
        return result;
    }
}
