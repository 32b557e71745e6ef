/*
 * Exposes steady-state inflow calculations as spreadsheet functions that pass their arguments, in
 * order, to Engineering.IPR.SteadyState and return its result unchanged. They differ from the
 * pseudosteady-state set by taking Pe, the pressure at a constant-pressure boundary, in place of
 * average reservoir pressure. ProdIndexSS returns a J in the bbl/(psi.d) unit that FlowRateSS and
 * FlowRateSSVogel expect. Nothing is validated or converted here.
 */
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.IPR
{

    #region Steady state flow

    /// <summary>
    /// The class has no fields, so calls share no state.
    /// </summary>
    public static class SteadyStateFunctions
    {
        /// <summary>
        /// The argument order is J, Pe, Pwf, Pb, with the bubble point last; it matches the
        /// pseudosteady-state Vogel wrapper apart from the outer pressure.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprVogelSsRate,
            Description = "Calculates Vogel inflow performance for steady state flow, [bbl/d].")]
        public static double FlowRateSSVogel(
            [ExcelUDFParameter(
                UnicodeName = "J",
                Description = "Steady state productivity index of the well, [bbl/(psi.d)].")]
            double J,
            [ExcelUDFParameter(
                UnicodeName = "Pe",
                Description = "Pressure at the constant-pressure boundary, [psi].")]
            double Pe,
            [ExcelUDFParameter(
                UnicodeName = "Pwf",
                Description = "Bottom-hole flowing pressure, [psi].")]
            double Pwf,
            [ExcelUDFParameter(
                UnicodeName = "Pb",
                Description = "Bubble point pressure, [psi].")]
            double Pb)
        {
            return Engineering.IPR.SteadyState.RateByGeneralizedVogel(J, Pe, Pwf, Pb);
        }

        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprSsRate,
            Description = "Calculates steady state production flow rate, [bbl/d].")]
        public static double FlowRateSS(
            [ExcelUDFParameter(
                UnicodeName = "J",
                Description = "Productivity index for steady state flow, [bbl/(psi.d)].")]
            double J,
            [ExcelUDFParameter(
                UnicodeName = "Pe",
                Description = "Pressure at the constant-pressure boundary, [psi].")]
            double Pe,
            [ExcelUDFParameter(
                UnicodeName = "Pwf",
                Description = "Bottom-hole flowing pressure, [psi].")]
            double Pwf)
        {
            // No Pb is passed, so this rate cannot take the bubble point into account;
            // FlowRateSSVogel is the variant that accepts Pb.
            return Engineering.IPR.SteadyState.Rate(J, Pe, Pwf);
        }

        /// <summary>
        /// Takes the same seven inputs, in the same units and order, as ProdIndexPSS; only the
        /// called SteadyState.ProductivityIndex differs. The two can therefore be fed from
        /// identical cells to compare flow regimes.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprSsPi,
            Description = "Calculates steady state productivity index for vertical well, [bbl/(psi.d)].")]
        public static double ProdIndexSS(
            [ExcelUDFParameter(
                UnicodeName = "K",
                Description = "Permeability, [mD].")]
            double K,
            [ExcelUDFParameter(
                UnicodeName = "h",
                Description = "Reservoir thickness, [ft].")]
            double h,
            [ExcelUDFParameter(
                UnicodeName = "Bl",
                Description = "Liquid formation volume factor, [bbl/STB].")]
            double Bl,
            [ExcelUDFParameter(
                UnicodeName = "Ul",
                Description = "Liquid viscosity, [cP].")]
            double Ul,
            [ExcelUDFParameter(
                UnicodeName = "Re",
                Description = "Drainage radius, [ft].")]
            double Re,
            [ExcelUDFParameter(
                UnicodeName = "Rw",
                Description = "Wellbore radius, [ft].")]
            double Rw,
            [ExcelUDFParameter(
                UnicodeName = "S",
                Description = "Skin factor, [dimensionless].")]
            double S)
        {
            return Engineering.IPR.SteadyState.ProductivityIndex(
                K, h, Bl, Ul, Re, Rw, S);
        }
    }

    #endregion
}
