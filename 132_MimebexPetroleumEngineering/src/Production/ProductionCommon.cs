using static System.Math;
using static Conditions.Condition;

namespace Mimebex.PetroleumEngineering.Production
{
    public static class ProductionCommon
    {
        /// <summary>
        /// Conversion factor: 1 acre = 43,560 ft². Inputs are in ft and results in acres.
        /// </summary>
        const double SqFeetPerAcre = 43560.0;

        /// <summary>
        /// Calculates drainage area for horizontal wells using Method 1.
        /// </summary>
        /// <param name="L">Length of horizontal portion of well.</param>
        /// <param name="b">Distance of well from the reservoir's boundary of influence.</param>
        /// <returns>Drainage area of the wellbore (acres).</returns>
        public static double DrainageAreaForHorizontalWellMethod1(double L, double b)
        {
            // http://www.petrowiki.org/Well_spacing
            // https://petrowiki.org/Reservoir_volume_estimation_using_areal_calculations#Horizontal_wells_usi

            // Method 1 treats the horizontal well as an elongated oval

            Requires(L, nameof(L)).IsGreaterOrEqual(0);
            Requires(b, nameof(b)).IsGreaterOrEqual(0);

            // The oval is a rectangle of L × 2b plus two half circles of radius b. Example: L =
            // 2000, b = 500 gives (2,000,000 + 785,398)/43560 ≈ 63.9 acres.
            return (2 * b * L + PI * b * b) / SqFeetPerAcre;
        }

        /// <summary>
        /// Calculates drainage area for horizontal wells using Method 2.
        /// </summary>
        /// <param name="L">Length of horizontal portion of well.</param>
        /// <param name="b">Distance of well from the reservoir's boundary of influence.</param>
        /// <returns>Drainage area of the wellbore (acres).</returns>
        public static double DrainageAreaForHorizontalWellMethod2(double L, double b)
        {
            // http://www.petrowiki.org/Well_spacing
            // https://petrowiki.org/Reservoir_volume_estimation_using_areal_calculations#Horizontal_wells_usi

            // Method 2 treats area drained as inscribed half-circles
            
            Requires(L, nameof(L)).IsGreaterOrEqual(0);
            Requires(b, nameof(b)).IsGreaterOrEqual(0);

            // R is the half-length plus the standoff. Example: L = 2000, b = 500 gives R = 1500
            // and π·1500·500/43560 ≈ 54.1 acres.
            var R = L / 2 + b;
            return PI * R * b / SqFeetPerAcre;
        }

        /// <summary>
        /// Calculates the effective wellbore radius for partial penetration, limited entry wells, slanted 
        /// wells, and other well flow convergence effects that involve effects beyond the completed interval.
        /// </summary>
        /// <param name="Rw">Wellbore radius (ft).</param>
        /// <param name="S">Skin.</param>
        /// <returns>Effective wellbore radius (ft).</returns>
        public static double EffectiveWellboreRadius(double Rw, double S)
        {
            Requires(Rw, nameof(Rw)).IsGreaterOrEqual(0);
            Requires(S, nameof(S)).IsInRange(-100, 100);

            // Inverse of S = −ln(Rwa/Rw). Example: Rw = 0.354, S = −2 gives Rwa ≈ 2.62 ft. A
            // positive skin shrinks the radius.
            double Rwa = Rw * Exp(-S);
            Ensures(Rwa).IsGreaterOrEqual(0);

            return Rwa;
        }

        /// <summary>
        /// Calculates the drainage radius of a well, given the area.
        /// </summary>
        /// <param name="A">The area (acres).</param>
        public static double DrainageRadius(double A)
        {
            Requires(A, nameof(A)).IsGreaterOrEqual(0);

            // Radius of a circle with the given area. Example: 40 acres gives sqrt(40·43560/π) ≈
            // 745 ft.
            double result = Sqrt(A * SqFeetPerAcre / PI);
            return result;
        }

    }
}
