using Conditions;

namespace Mimebex.PetroleumEngineering.Production
{
    public static class TransientFlow
    {
        /// <summary>
        ///     Compute productivity index from transient flow working equation 
        /// </summary>
        /// <param name="time">time in hours</param> 
        /// <param name="K">formation permeability, md</param>
        /// <param name="h">well perforation height, ft</param>
        /// <param name="Bl">formation volume factor of liquid, rb/stb</param>
        /// <param name="Ul">viscosity of liquid, cp</param>
        /// <param name="Ct">formation compressibility, psi-1</param>
        /// <param name="Rw">wellbore radius, ft</param>
        /// <param name="S">skin factor, dimensionless</param>
        public static double ProductivityIndex(double time, 
                                               double K,
                                               double h, 
                                               double Bl,
                                               double Ul,
                                               double porosity,
                                               double Ct,
                                               double Rw, 
                                               double S)
        {
            Condition.Requires(K, nameof(K)).IsGreaterOrEqual(0);
            Condition.Requires(h, nameof(h)).IsGreaterOrEqual(0);
            // Compressibility is bounded to [0, 1] psi-1, but a value of zero still divides by
            // zero in the log term below.
            Condition.Requires(Ct, nameof(Ct)).IsInRange(0, 1);
            Condition.Requires(Bl, nameof(Bl)).IsGreaterThan(0);
            Condition.Requires(Ul, nameof(Ul)).IsGreaterThan(0);
            Condition.Requires(time, nameof(time)).IsGreaterThan(0);
            Condition.Requires(Rw, nameof(Rw)).IsGreaterThan(0);
            // Skin is limited to a ±100 band; negative values model stimulated wells.
            Condition.Requires(S, nameof(S)).IsInRange(-100, 100);
            
            // Field-unit transient working equation: 162.6 and 3.23 are the constants of the
            // semi-log radial-flow solution with time in hours, and the skin term enters as
            // 0.87·S. Porosity is not validated, so zero porosity divides by zero inside the log.
            double value = 
                K * h / (162.6 * Bl * Ul) 
                * 1 / (
                    System.Math.Log10(time) 
                    + System.Math.Log10(K / (porosity * Ul * Ct * Rw * Rw)) 
                    - 3.23 
                    + 0.87 * S);

            // A small total time or a large negative skin can make the denominator negative,
            // giving a negative index that this check rejects.
            Condition.Ensures(value, "result").IsGreaterOrEqual(0);
            return value;
        }


        /// <summary>
        ///     Compute rate by productivity index 
        /// </summary>
        /// <param name="J">productivity index</param>
        /// <param name="Pi">reservoir pressure</param>
        /// <param name="Pwf">bottomhole flowing pressure</param>
        public static double Rate(double J, double Pi, double Pwf) =>
            InflowPerformance.Rate(J, Pi, Pwf);


        /// <summary>
        ///     Compute rate by generalized vogel equation
        /// </summary>
        /// <param name="J">productivity index</param>
        /// <param name="Pi">reservoir pressure</param>
        /// <param name="Pwf">bottomhole flowing pressure</param>
        /// <param name="Pb">bubble pressure</param>
        public static double RateByGeneralizedVogel(double J, double Pi, double Pwf, double Pb) =>
            InflowPerformance.RateByGeneralizedVogel(J, Pi, Pwf, Pb);
    }
}
