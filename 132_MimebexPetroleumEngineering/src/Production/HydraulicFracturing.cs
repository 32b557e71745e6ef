using static System.Math;
using static Conditions.Condition;

namespace Mimebex.PetroleumEngineering.Production
{
    /// <summary>
    /// Fracture conductivity and the skin it produces. Lengths are in ft and permeabilities in md.
    /// </summary>
    public static class HydraulicFracturing
    {
        /// <summary>
        /// Calculates the dimensionless fracture conductivity.
        /// </summary>
        /// <param name="fracturePermeability">The permeability of the fracture (md).</param>
        /// <param name="fractureWidth">The width of the fracture (ft).</param>
        /// <param name="reservoirPermeability">The permeability of the reservoir (md).</param>
        /// <param name="fractureHalfLength">The half length of the fracture (ft).</param>
        /// <returns>Dimensionless fracture conductivity.</returns>
        public static double Cfd(double fracturePermeability, double fractureWidth, double reservoirPermeability, double fractureHalfLength)
        {
            Requires(fracturePermeability, nameof(fracturePermeability)).IsGreaterThan(0);
            Requires(fractureWidth, nameof(fractureWidth)).IsGreaterThan(0);
            Requires(reservoirPermeability, nameof(reservoirPermeability)).IsGreaterThan(0);
            Requires(fractureHalfLength, nameof(fractureHalfLength)).IsGreaterThan(0);

            // Example: kf = 100000 md, w = 0.01 ft, k = 1 md, xf = 100 ft gives Cfd = 1000/100 =
            // 10.
            var cfd = fracturePermeability * fractureWidth / (reservoirPermeability * fractureHalfLength);
            Ensures(cfd).IsGreaterThan(0);

            return cfd;
        }

        /// <summary>
        /// Calculates the effective wellbore radius.
        /// Economides, M.J., Hill, A.D., Ehlig-Economides, C.A. and Zhu, Ding. 2012. Petroleum Production Systems, Second Edition. Prentice Hall. pg 350, item 16.104.
        /// </summary>
        /// <param name="fractureHalfLength">The half length of the fracture (ft).</param>
        /// <param name="cfd">Dimensionless fracture conductivity.</param>
        /// <returns>Effective wellbore radius (ft).</returns>
        public static double EffectiveWellboreRadius(double fractureHalfLength, double cfd)
        {
            Requires(fractureHalfLength, nameof(fractureHalfLength)).IsGreaterThan(0);
            Requires(cfd, nameof(cfd)).IsGreaterThan(0);

            // Example: Cfd = 10, xf = 100 ft gives 100/(0.314 + 2) ≈ 43.2 ft. As Cfd grows without
            // bound, Reff approaches xf/2. A low Cfd shrinks Reff sharply.
            var Reff = fractureHalfLength / (PI / (cfd) + 2);

            Ensures(Reff).IsGreaterThan(0);

            return Reff;
        }

        /// <summary>
        /// Calculates the skin factor, given the effective borehole radius.
        /// </summary>
        /// <param name="effectiveWellboreRadius">The effective wellbore radius.</param>
        /// <param name="wellboreRadius">The wellbore radius.</param>
        /// <returns>The equivalent skin factor.</returns>
        static double EquivalentSkinFactor(double effectiveWellboreRadius, double wellboreRadius)
        {
            Requires(effectiveWellboreRadius, nameof(effectiveWellboreRadius)).IsGreaterThan(0);
            Requires(wellboreRadius, nameof(wellboreRadius)).IsGreaterThan(0);

            // S is negative when Reff > Rw, as with a stimulating fracture. Example: Reff = 43.2
            // ft, Rw = 0.354 ft gives S ≈ −4.8. The range check throws if the radius ratio exceeds
            // e^100 either way.
            var S = -Log(effectiveWellboreRadius / wellboreRadius);
            Ensures(S).IsInRange(-100, 100);

            return S;
        }

        /// <summary>
        /// Calculates the skin factor, given the fracture half-length and the dimensionless fracture conductivity.
        /// </summary>
        /// <param name="fractureHalfLength">The fracture half-length (ft).</param>
        /// <param name="cfd">The dimensionless fracture conductivity.</param>
        /// <param name="wellboreRadius">The wellbore radius (ft).</param>
        /// <returns>The equivalent skin factor.</returns>
        static double EquivalentSkinFactor(double fractureHalfLength, double cfd, double wellboreRadius) =>
            EquivalentSkinFactor(EffectiveWellboreRadius(fractureHalfLength, cfd), wellboreRadius);

        /// <summary>
        /// Calculates the equivalent skin factor given fracture and reservoir parameters.
        /// </summary>
        /// <param name="Xf">The fracture half-length (ft).</param>
        /// <param name="W">The fracture width (ft).</param>
        /// <param name="K_fracture">The permeability of the fracture (md).</param>
        /// <param name="K">The permeability of the reservoir (md).</param>
        /// <param name="Rw">The wellbore radius (ft).</param>
        /// <returns>The equivalent skin factor.</returns>
        public static double EquivalentSkinFactor(double Xf, double W, double K_fracture, double K, double Rw)
        {
            // Argument order differs between the two calls: Cfd takes (kf, w, k, xf), and the
            // public signature is (Xf, W, K_fracture, K, Rw). Keep this mapping if either
            // signature changes.
            var cfd = Cfd(K_fracture, W, K, Xf);
            return EquivalentSkinFactor(Xf, cfd, Rw);
        }
    }
}
