/*
 * Exposes pseudosteady-state inflow calculations as spreadsheet functions. Each is a thin static
 * wrapper that passes its arguments, in order, to a method of Engineering.IPR.PseudosteadyState or
 * Engineering.IPR.InflowPerformance and returns that result unchanged. The wrappers hold no state
 * and need no call order. They neither validate nor convert inputs, so values must already be in
 * the units given in the parameter descriptions. Results chain together: ProdIndexPSS returns a
 * productivity index in the same bbl/(psi.d) unit as the J argument of FlowRatePSS and
 * FlowRatePSSVogel, and KlinsExponentD takes the same Pres and Pb as FlowRatePSSKlins.
 */
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.IPR
{
    #region Pseudosteady state flow

    /// <summary>
    /// The class has no fields, so calls share nothing through it.
    /// </summary>
    public static class PseudosteadyStateFunctions
    {
        /// <summary>
        /// Uses P_average as the outer pressure, where the steady-state and transient versions take
        /// Pe and Pi. The bubble point Pb comes last, after Pwf, which is the reverse of the order
        /// in FlowRatePSSKlins.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprVogelPssRate,
            Description = "Calculates Vogel inflow performance for pseudosteady state flow, [bbl/d].")]
        public static double FlowRatePSSVogel(
            [ExcelUDFParameter(
                UnicodeName = "J",
                Description = "Pseudosteady state productivity index of the well, [bbl/(psi.d)].")]
            double J,
            [ExcelUDFParameter(
                UnicodeName = "P_average",
                Description = "Average reservoir pressure, [psi].")]
            double P_average,
            [ExcelUDFParameter(
                UnicodeName = "Pwf",
                Description = "Bottom-hole flowing pressure, [psi].")]
            double Pwf,
            [ExcelUDFParameter(
                UnicodeName = "Pb",
                Description = "Bubble point pressure, [psi].")]
            double Pb)
        {
            // The argument order J, P_average, Pwf, Pb must match the parameter order of
            // RateByGeneralizedVogel, because all four are doubles and a swap would still compile
            // without error.
            return Engineering.IPR.PseudosteadyState.RateByGeneralizedVogel(J, P_average, Pwf, Pb);
        }

        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprPssRate,
            Description = "Calculates pseudosteady state production flow rate, [bbl/d].")]
        public static double FlowRatePSS(
            [ExcelUDFParameter(
                UnicodeName = "J",
                Description = "Productivity index for pseudosteady state flow, [bbl/(psi.d)].")]
            double J,
            [ExcelUDFParameter(
                UnicodeName = "P_average",
                Description = "Average reservoir pressure, [psi].")]
            double P_average,
            [ExcelUDFParameter(
                UnicodeName = "Pwf",
                Description = "Bottom-hole flowing pressure, [psi].")]
            double Pwf)
        {
            // No bubble-point argument is passed, so any treatment of Pwf below Pb or above
            // P_average is left entirely to PseudosteadyState.Rate.
            return Engineering.IPR.PseudosteadyState.Rate(J, P_average, Pwf);
        }

        /// <summary>
        /// Returns hours, not days, although the rate functions work in bbl/d. Porosity is a
        /// fraction, so 20 percent porosity must be entered as 0.2, not 20.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.WellTimeToPssOil,
            Description = "Calculates time to reach pseudosteady state for oil well with regular-shaped drainage area, [h].")]
        public static double TimeToPSS(
            [ExcelUDFParameter(
                UnicodeName = "Re",
                Description = "Drainage radius, [ft].")]
            double Re,
            [ExcelUDFParameter(
                UnicodeName = "K",
                Description = "Permeability, [mD].")]
            double K,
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
            double Ct)
        {
            return Engineering.IPR.PseudosteadyState.TimeToPseudosteadyState(
                Re, K, Ul, porosity, Ct);
        }

        /// <summary>
        /// Both radii are in feet and are passed separately, so any ratio such as Re/Rw is formed
        /// only inside ProductivityIndex. There is no range check here on S, or on Rw being smaller
        /// than Re.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprPssPi,
            Description = "Calculates pseudosteady state productivity index for vertical well, [bbl/(psi.d)].")]
        public static double ProdIndexPSS(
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
            // The parameter order K, h, Bl, Ul, Re, Rw, S maps one to one onto the spreadsheet
            // argument order.
            return Engineering.IPR.PseudosteadyState.ProductivityIndex(
                K, h, Bl, Ul, Re, Rw, S);
        }

        /// <summary>
        /// The Fetkovich rate uses a performance coefficient C and an exponent n instead of a
        /// productivity index, and it reports STB/d rather than bbl/d. C must be in units
        /// consistent with psi raised to the power 2n.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprFetkovichPssRate,
            Description = "Calculates Fetkovich backpressure IPR flow rate for oil, [STB/d]. Fetkovich (1973) correlation.")]
        public static double FlowRatePSSFetkovich(
            [ExcelUDFParameter(
                UnicodeName = "C",
                Description = "Performance coefficient, [STB/(d·psi^2n)].")]
            double C,
            [ExcelUDFParameter(
                UnicodeName = "n",
                Description = "Flow exponent (0.5 to 1.0), [dimensionless].")]
            double n,
            [ExcelUDFParameter(
                UnicodeName = "Pres",
                Description = "Average reservoir pressure, [psi].")]
            double Pres,
            [ExcelUDFParameter(
                UnicodeName = "Pwf",
                Description = "Bottom-hole flowing pressure, [psi].")]
            double Pwf)
        {
            // Calls InflowPerformance rather than PseudosteadyState; the same class also serves
            // the Klins functions below.
            return Engineering.IPR.InflowPerformance.RateByFetkovich(C, n, Pres, Pwf);
        }

        /// <summary>
        /// The description defines AOF as the rate at Pwf = 0, yet no Pwf is passed, so that case
        /// is handled inside MaxRateByFetkovich and not by this wrapper.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprFetkovichPssAof,
            Description = "Calculates Fetkovich maximum flow rate (AOF) at Pwf = 0, [STB/d]. Fetkovich (1973) correlation.")]
        public static double AofPSSFetkovich(
            [ExcelUDFParameter(
                UnicodeName = "C",
                Description = "Performance coefficient, [STB/(d·psi^2n)].")]
            double C,
            [ExcelUDFParameter(
                UnicodeName = "n",
                Description = "Flow exponent (0.5 to 1.0), [dimensionless].")]
            double n,
            [ExcelUDFParameter(
                UnicodeName = "Pres",
                Description = "Average reservoir pressure, [psi].")]
            double Pres)
        {
            return Engineering.IPR.InflowPerformance.MaxRateByFetkovich(C, n, Pres);
        }

        /// <summary>
        /// QoMax is an input here rather than a computed value, so it must be supplied from a test
        /// or another calculation. Pb comes before Pwf in this signature.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprKlinsPssRate,
            Description = "Calculates Klins-Clark modified Vogel IPR flow rate for oil, [STB/d]. Klins & Clark (1993) correlation.")]
        public static double FlowRatePSSKlins(
            [ExcelUDFParameter(
                UnicodeName = "QoMax",
                Description = "Maximum oil flow rate (AOF), [STB/d].")]
            double QoMax,
            [ExcelUDFParameter(
                UnicodeName = "Pres",
                Description = "Average reservoir pressure, [psi].")]
            double Pres,
            [ExcelUDFParameter(
                UnicodeName = "Pb",
                Description = "Bubble point pressure, [psi].")]
            double Pb,
            [ExcelUDFParameter(
                UnicodeName = "Pwf",
                Description = "Bottom-hole flowing pressure, [psi].")]
            double Pwf)
        {
            return Engineering.IPR.InflowPerformance.RateByKlins(QoMax, Pres, Pb, Pwf);
        }

        /// <summary>
        /// Exposes the pressure-dependent exponent d from Pres and Pb alone. These are the same two
        /// pressures FlowRatePSSKlins takes, so both functions can read the same cells.
        /// </summary>
        [ExcelUDF(
            UnicodeName = WellFlowFunctionNames.IprKlinsExponent,
            Description = "Calculates Klins-Clark pressure-dependent exponent d, [dimensionless]. Klins & Clark (1993) correlation.")]
        public static double KlinsExponentD(
            [ExcelUDFParameter(
                UnicodeName = "Pres",
                Description = "Average reservoir pressure, [psi].")]
            double Pres,
            [ExcelUDFParameter(
                UnicodeName = "Pb",
                Description = "Bubble point pressure, [psi].")]
            double Pb)
        {
            return Engineering.IPR.InflowPerformance.KlinsExponent(Pres, Pb);
        }
    }

    #endregion
}
