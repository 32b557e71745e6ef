using static System.Math;
using static Conditions.Condition;

namespace Mimebex.PetroleumEngineering.Production
{
    /// <summary>
    /// Rate relations built on a productivity index. These methods perform no unit conversion, so
    /// the rate is in whatever units J carries.
    /// </summary>
    public static class InflowPerformance
    {
        /// <summary>
        /// Calculates the well rate by Darcy equation.
        /// </summary>
        /// <param name="iPressure">Reservoir pressure (initial pressure or average pressure).</param>
        /// <param name="Pwf">Bottomhole flowing pressure.</param>
        /// <param name="J">Productivity index.</param>
        /// <returns>Well rate.</returns>
        public static double Rate(double J, double iPressure, double Pwf)
        {
            // http://www.petrowiki.org/Well_performance
            // https://petrowiki.org/Well_productivity_index

            Requires(iPressure, nameof(iPressure)).IsGreaterThan(0);
            Requires(Pwf, nameof(Pwf)).IsGreaterOrEqual(0);
            
            var drawDown = iPressure - Pwf;
            // Pwf above the reservoir pressure is rejected here rather than returning a negative
            // rate.
            Requires(drawDown, nameof(drawDown)).IsGreaterOrEqual(0);

            var rate = J * drawDown;
            // J itself is never checked, so a negative J fails only at this postcondition.
            Ensures(rate).IsGreaterOrEqual(0);

            return rate;
        }

        /// <summary>
        /// Calculates the well rate by the Vogel correlation.
        /// </summary>
        /// <param name="bottomholeFlowingPressure">Bottomhole flowing pressure.</param>
        /// <param name="iPressure">Reservoir pressure (initial pressure or average pressure).</param>
        /// <param name="productivityIndex">Productivity index.</param>
        /// <returns>The well rate.</returns>
        static double RateByVogel(double productivityIndex, double iPressure, double bottomholeFlowingPressure)
        {
            // http://www.petrowiki.org/Well_performance
            // https://petrowiki.org/Vogel's_inflow_performance_relationship_(IPR)#Equations

            Requires(iPressure, nameof(iPressure)).IsGreaterThan(0);
            Requires(bottomholeFlowingPressure, nameof(bottomholeFlowingPressure)).IsGreaterOrEqual(0);
            Requires(productivityIndex, nameof(productivityIndex)).IsGreaterOrEqual(0);
            Requires(iPressure - bottomholeFlowingPressure, "drawDown").IsGreaterOrEqual(0);

            // This is 1/1.8, so the maximum rate is J·P/1.8. Example: J = 1, P = 1800 gives a
            // maximum of 1000.
            const double coef = 0.5555555555555556;
            var max = coef * productivityIndex * iPressure;
            var x = bottomholeFlowingPressure / iPressure;
            // At x = 0 this gives the full maximum rate. At x = 1 the factor is 1 − 0.2 − 0.8 = 0,
            // so there is no flow at zero drawdown.
            var result = max * (1 - 0.2 * x - 0.8 * x * x);
            Ensures(result).IsGreaterOrEqual(0);

            return result;
        }

        /// <summary>
        /// Calculates rates using the generalized Vogel equation.
        /// </summary>
        /// <param name="iPressure">Reservoir pressure (initial pressure or average pressure).</param>
        /// <param name="Pwf">Bottomhole flowing pressure.</param>
        /// <param name="Pb">Bubble point pressure.</param>
        /// <param name="J">The productivity index.</param>
        /// <returns>Well rate.</returns>
        /// <remarks>
        /// For the fifth analytic element, rate by generalized Vogel, below bubble point.
        /// https://petrowiki.org/File:PEH-Figure_3_9b-LEE-09-19-2012.jpg
        /// For the fourth analytic element, rate by generalized Vogel, above and below bubble point.
        /// https://petrowiki.org/File:PEH-Figure_3_9a-LEE-09-19-2012.jpg
        /// </remarks>
        public static double RateByGeneralizedVogel(double J, double iPressure, double Pwf, double Pb)
        {
            // http://www.petrowiki.org/Well_performance
            // https://petrowiki.org/Vogel's_inflow_performance_relationship_(IPR)#Equations

            if (iPressure <= Pb) 
                return RateByVogel(J, iPressure, Pwf);             

            // Above the bubble point the relation is linear. In this branch the straight-line rate
            // returns without any input validation.
            if (Pwf >= Pb)
                return J * (iPressure - Pwf);

            var rateAboveBubblePoint = J * (iPressure - Pb);
            // Below the bubble point, Vogel is applied with Pb in place of the reservoir pressure.
            // The two branches meet continuously at Pwf = Pb.
            var rateBelowBubblePoint = RateByVogel(J, Pb, Pwf);

            return rateAboveBubblePoint + rateBelowBubblePoint;
        }
    }
}
