using System;
using Mimebex.Engineering.Core.Validation;

namespace Mimebex.Engineering.IPR
{
    /// <summary>
    /// Transient flow productivity index calculations
    /// </summary>
    public static class TransientFlow
    {
        /// <summary>
        /// Calculate productivity index based on Radial flow model
        /// </summary>
        /// <param name="time">Time at bottom-hole condition in hr</param>
        /// <param name="K">Permeability in md</param>
        /// <param name="h">Formation thickness in ft</param>
        /// <param name="Bl">Liquid formation volume factor in bbl/stb</param>
        /// <param name="Ul">Viscosity in cp</param>
        /// <param name="porosity">Porosity, dimensionless (0.15 for 15%). Must be in (0, 1).</param>
        /// <param name="Ct">Total compressibility in psi^(-1)</param>
        /// <param name="Rw">Wellbore radius in ft</param>
        /// <param name="S">Skin factor</param>
        /// <returns>Productivity index in ft^2/psi-hr</returns>
        public static double ProductivityIndex(double time, double K, double h, double Bl, double Ul,
            double porosity, double Ct, double Rw, double S)
        {
            // Time and porosity must be positive for the logarithms below. Porosity is passed as a
            // fraction, so 15% is 0.15.
            PermeabilityBounds.Any.Validate(K);
            ReservoirLengthBounds.FormationThickness.Validate(h);
            ProductionBounds.Compressibility.Validate(Ct);
            ProductionBounds.FormationVolumeFactor.Validate(Bl);
            PtaFluidBounds.Viscosity.Validate(Ul);
            ProductionBounds.Time.Validate(time);
            ReservoirLengthBounds.WellboreRadiusPositive.Validate(Rw);
            ProductionBounds.SkinFactor.Validate(S);
            PorosityBounds.Positive.Validate(porosity);

            // Example: t = 10 h, K = 100 md, porosity 0.2, Ul = 1 cp, Ct = 1e-5 1/psi, Rw = 0.3
            // ft, S = 0. The log terms are 1 + log10(5.56e8) ≈ 9.745, and subtracting 3.23 gives a
            // term of about 6.52. A strongly negative S can push the term to zero or below.
            double term = Math.Log10(time) + Math.Log10(K / (porosity * Ul * Ct * Rw * Rw)) - 3.23 + 0.87 * S;
            // The term is the divisor of J. This check reports S as the offending argument, with
            // the formula and the inputs in the message.
            term = ProductionCommon.RequirePositiveInflowTerm(term, nameof(S), S,
                "log10(t) + log10(k/(phi*mu*ct*rw^2)) - 3.23 + 0.87*S",
                $"t = {time} h, K = {K} md, porosity = {porosity}, Rw = {Rw} ft, S = {S}");
            // Multiplying by 1 and then dividing by term is simply division by term. 162.6 is the
            // field-unit constant of the log10 form.
            double J = K * h / (162.6 * Bl * Ul) * 1 / term;
            ProductionBounds.ProductivityIndex.Validate(J, "result");
            return J;
        }

        /// <inheritdoc cref="InflowPerformance.Rate(double, double, double)" />
        public static double Rate(double J, double Pi, double Pwf) => InflowPerformance.Rate(J, Pi, Pwf);

        /// <inheritdoc cref="InflowPerformance.RateByGeneralizedVogel(double, double, double, double)" />
        public static double RateByGeneralizedVogel(double J, double Pi, double Pwf, double Pb)
            => InflowPerformance.RateByGeneralizedVogel(J, Pi, Pwf, Pb);
    }
}
