/*
 * Exposes transient-flow inflow calculations as spreadsheet functions that pass their arguments,
 * in order, to Engineering.IPR.TransientFlow. Here the outer pressure is the initial reservoir
 * pressure Pi, and J depends on time. ProdIndexTF computes J for a given elapsed time, and that
 * value is then passed into FlowRateTF or FlowRateTFVogel. A rate at a different time therefore
 * needs a freshly computed J.
 */
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.IPR
{
    #region Transient-state flow

    public static class TransientFlowFunctions
    {
        /// <summary>
        /// J must already have been evaluated at the time of interest, because this wrapper takes
        /// no time argument itself.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprVogelTfRate,
            Description = "Calculates Vogel inflow performance for transient-state flow, [bbl/d].")]
        public static double FlowRateTFVogel(
            [ExcelUDFParameter(
                UnicodeName = "J",
                Description = "Productivity index for transient-state flow. It's time-dependant, [bbl/(psi.d)].")]
            double J,
            [ExcelUDFParameter(
                UnicodeName = "Pi",
                Description = "Initial reservoir pressure, [psi].")]
            double Pi,
            [ExcelUDFParameter(
                UnicodeName = "Pwf",
                Description = "Bottom-hole flowing pressure, [psi].")]
            double Pwf,
            [ExcelUDFParameter(
                UnicodeName = "Pb",
                Description = "Bubble point pressure, [psi].")]
            double Pb)
        {
            return Engineering.IPR.TransientFlow.RateByGeneralizedVogel(J, Pi, Pwf, Pb);
        }

        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprTfRate,
            Description = "Calculates transient-state production flow rate, [bbl/d].")]
        public static double FlowRateTF(
            [ExcelUDFParameter(
                UnicodeName = "J",
                Description = "Productivity index for transient-state flow. It's time-dependant, [bbl/(psi.d)].")]
            double J,
            [ExcelUDFParameter(
                UnicodeName = "Pi",
                Description = "Initial reservoir pressure, [psi].")]
            double Pi,
            [ExcelUDFParameter(
                UnicodeName = "Pwf",
                Description = "Bottom-hole flowing pressure, [psi].")]
            double Pwf)
        {
            // The rate comes from J, Pi and Pwf only; time dependence enters solely through the J
            // supplied.
            return Engineering.IPR.TransientFlow.Rate(J, Pi, Pwf);
        }

        /// <summary>
        /// time is in hours, the same unit TimeToPSS returns, so the two values can be compared
        /// directly. Unlike ProdIndexPSS, there is no drainage radius Re; porosity and Ct appear
        /// instead.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprTfPi,
            Description = "Calculates transient state productivity index for vertical well, [bbl/(psi.d)].")]
        public static double ProdIndexTF(
            [ExcelUDFParameter(
                UnicodeName = "time",
                Description = "Time, [h].")]
            double time,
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
                UnicodeName = "porosity",
                Description = "Porosity, [fraction].")]
            double porosity,
            [ExcelUDFParameter(
                UnicodeName = "Ct",
                Description = "Total compressibility, [1/psi].")]
            double Ct,
            [ExcelUDFParameter(
                UnicodeName = "Rw",
                Description = "Wellbore radius, [ft].")]
            double Rw,
            [ExcelUDFParameter(
                UnicodeName = "S",
                Description = "Skin factor, [dimensionless].")]
            double S)
        {
            // Nine doubles are passed in the order time, K, h, Bl, Ul, porosity, Ct, Rw, S. Time
            // comes first here, not last, so swapping it with another double would compile without
            // error.
            return Engineering.IPR.TransientFlow.ProductivityIndex(
                time, K, h, Bl, Ul, porosity, Ct, Rw, S);
        }
    }

    #endregion
}
