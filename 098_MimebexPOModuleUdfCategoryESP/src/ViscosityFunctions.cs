/*
 * Exposes Excel functions that adjust water-based pump performance for viscous fluid, plus quick
 * screening outputs. Three of them each apply one supplied correction factor to one water value:
 * head, efficiency or flow rate. The factors are inputs and are not computed here. The other two
 * take a viscosity and return a screening factor or a text recommendation. All five forward their
 * arguments unchanged to Viscosity methods.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.AL.ESP;

namespace Mimebex.PO.Module.Udf.Category.ESP
{
    public static class ViscosityFunctions
    {
        [ExcelUDF(UnicodeName = "PO.ESP.Viscosity.Head.Corr",
                 Description = "Applies viscosity correction to head, [ft].")]
        public static double ViscosityHeadCorrected(
            [ExcelUDFParameter(UnicodeName = "H_water", Description = "Head on water, [ft].")]
            double headOnWater,
            [ExcelUDFParameter(UnicodeName = "C_H", Description = "Head correction factor, [dimensionless].")]
            double headCorrectionFactor)
        {
            // Corrected head, in ft, can stand in for head_per_stage in the stage and
            // discharge-pressure functions when the fluid is viscous.
            return Viscosity.CorrectedHead(headOnWater, headCorrectionFactor);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Viscosity.Eff.Corr",
                 Description = "Applies viscosity correction to efficiency, [fraction].")]
        public static double ViscosityEfficiencyCorrected(
            [ExcelUDFParameter(UnicodeName = "Eff_water", Description = "Efficiency on water, [fraction].")]
            double efficiencyOnWater,
            [ExcelUDFParameter(UnicodeName = "C_Eff", Description = "Efficiency correction factor, [dimensionless].")]
            double efficiencyCorrectionFactor)
        {
            // Both inputs are dimensionless. The corrected value can feed the efficiency input of
            // PO.ESP.BrakeHP.
            return Viscosity.CorrectedEfficiency(efficiencyOnWater, efficiencyCorrectionFactor);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Viscosity.Rate.Corr",
                 Description = "Applies viscosity correction to flow rate, [gal[US]/min].")]
        public static double ViscosityRateCorrected(
            [ExcelUDFParameter(UnicodeName = "Q_water", Description = "Flow rate on water, [gal[US]/min].")]
            double flowRateOnWater,
            [ExcelUDFParameter(UnicodeName = "C_Q", Description = "Flow rate correction factor, [dimensionless].")]
            double flowRateCorrectionFactor)
        {
            // The rate is in US gpm, matching PO.ESP.HydraulicHP.GPM rather than the bbl/d
            // functions.
            return Viscosity.CorrectedFlowRate(flowRateOnWater, flowRateCorrectionFactor);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Viscosity.Quick.Factor",
                 Description = "Simplified viscosity correction for screening, [dimensionless].")]
        public static double ViscosityQuickFactor(
            [ExcelUDFParameter(UnicodeName = "viscosity", Description = "Fluid viscosity, [cP].")]
            double viscosityCp,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")]
            double specificGravity)
        {
            // Takes dynamic viscosity in cP together with SG, whereas the recommendation below
            // takes kinematic viscosity in cSt.
            return Viscosity.QuickFactor(viscosityCp, specificGravity);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Viscosity.Recommendation",
                 Description = "Returns viscosity-based ESP recommendation.")]
        public static string ViscosityRecommendation(
            [ExcelUDFParameter(UnicodeName = "viscosity_cSt", Description = "Kinematic viscosity, [cSt].")]
            double viscosityCst)
        {
            // To convert from cP, divide by SG: 100 cP at SG 0.9 is about 111 cSt. The library's
            // text is returned unchanged.
            return Viscosity.ViscosityRecommendation(viscosityCst);
        }
    }
}
