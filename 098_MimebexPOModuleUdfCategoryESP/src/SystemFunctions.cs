/*
 * Exposes six well-system and nodal-analysis calculations from SystemAnalysis as Excel functions.
 * Each forwards its arguments unchanged to one library method. Friction head supplies the
 * friction_head input of the TDH functions. The nodal functions relate reservoir inflow to pump
 * setting depth and the pressure the pump sees. Rates differ in basis: the friction function uses
 * intake-condition bbl/d, while the AOF and drawdown functions use stock-tank STB/d.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.AL.ESP;

namespace Mimebex.PO.Module.Udf.Category.ESP
{
    /// <summary>
    /// Holds no state, so each nodal value depends only on the arguments of its own call.
    /// </summary>
    public static class SystemFunctions
    {
        [ExcelUDF(UnicodeName = "PO.ESP.System.Hfric",
                 Description = "Simplified friction head calculation, [ft].")]
        public static double SystemFrictionHead(
            [ExcelUDFParameter(UnicodeName = "Q", Description = "Liquid rate at pump intake conditions, Qo·Bo + Qw·Bw, not stock-tank, [bbl/d].")]
            double flowRate,
            [ExcelUDFParameter(UnicodeName = "tubing_ID", Description = "Tubing inner diameter, [in].")]
            double tubingId,
            [ExcelUDFParameter(UnicodeName = "tubing_length", Description = "Tubing length, [ft].")]
            double tubingLength,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")]
            double specificGravity)
        {
            // Tubing ID is in inches and length in feet. The result is in feet and fits the
            // friction_head input of PO.ESP.TDH directly.
            return SystemAnalysis.CalculateFrictionHead(flowRate, tubingId, tubingLength, specificGravity);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Nodal.AOF",
                 Description = "Calculates Absolute Open Flow potential, [STB/d].")]
        public static double NodalAof(
            [ExcelUDFParameter(UnicodeName = "P_res", Description = "Static reservoir pressure, [psi].")]
            double reservoirPressure,
            [ExcelUDFParameter(UnicodeName = "PI", Description = "Productivity index, [STB/(psi.d)].")]
            double productivityIndex,
            [ExcelUDFParameter(UnicodeName = "Pb", Description = "Bubble point pressure, [psi].")]
            double bubblePointPressure)
        {
            // Takes the bubble point alongside reservoir pressure and PI. The result is in STB/d,
            // the same basis as the rate NodalDrawdown takes.
            return SystemAnalysis.AbsoluteOpenFlow(reservoirPressure, productivityIndex, bubblePointPressure);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Nodal.Drawdown",
                 Description = "Calculates drawdown at given production rate, [psi].")]
        public static double NodalDrawdown(
            [ExcelUDFParameter(UnicodeName = "Q", Description = "Production rate, [STB/d].")]
            double flowRate,
            [ExcelUDFParameter(UnicodeName = "PI", Description = "Productivity index, [STB/(psi.d)].")]
            double productivityIndex)
        {
            // By the definition of productivity index, drawdown is rate over PI: 1000 STB/d at 2
            // STB/(psi·d) gives 500 psi.
            return SystemAnalysis.Drawdown(flowRate, productivityIndex);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Nodal.Submergence",
                 Description = "Calculates submergence above pump intake, [ft].")]
        public static double NodalSubmergence(
            [ExcelUDFParameter(UnicodeName = "PIP", Description = "Pump intake pressure, [psi].")]
            double pumpIntakePressure,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")]
            double specificGravity)
        {
            // This gives intake pressure as a fluid column. With the 0.433·SG psi/ft gradient
            // named in the descriptions below, 433 psi at SG 1.0 is a 1000 ft column.
            return SystemAnalysis.Submergence(pumpIntakePressure, specificGravity);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Nodal.MinPumpDepth",
                 Description = "Calculates the shallowest depth an ESP can be set and still get its required suction pressure, D − (Pwf − P_suction)/(0.433·SG) (Guo Eq. 14.2), [ft].")]
        public static double NodalMinPumpDepth(
            [ExcelUDFParameter(UnicodeName = "D", Description = "Depth of the producing interval, [ft].")]
            double reservoirDepth,
            [ExcelUDFParameter(UnicodeName = "Pwf", Description = "Flowing bottom-hole pressure at the delivery rate, [psi].")]
            double flowingBottomholePressure,
            [ExcelUDFParameter(UnicodeName = "P_suction", Description = "Pressure the pump needs at its suction, on the same basis as Pwf, [psi].")]
            double requiredSuctionPressure,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Specific gravity of the fluid between the pump and the interval (water = 1), [dimensionless].")]
            double specificGravity)
        {
            // Using the formula in the description: with D 8000 ft, Pwf 1500 psi, P_suction 200
            // psi and SG 1.0, the depth is 8000 − 1300/0.433 ≈ 8000 − 3002 = 4998 ft.
            return SystemAnalysis.MinimumPumpDepth(
                reservoirDepth, flowingBottomholePressure, requiredSuctionPressure, specificGravity);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Nodal.Psuction",
                 Description = "Calculates the suction pressure of a pump set at a given depth, Pwf − 0.433·SG·(D − D_pump) (Economides Eq. 20-29); negative when the well cannot lift fluid to it, [psi].")]
        public static double NodalPsuction(
            [ExcelUDFParameter(UnicodeName = "D", Description = "Depth of the producing interval, [ft].")]
            double reservoirDepth,
            [ExcelUDFParameter(UnicodeName = "Pwf", Description = "Flowing bottom-hole pressure at the delivery rate, [psi].")]
            double flowingBottomholePressure,
            [ExcelUDFParameter(UnicodeName = "D_pump", Description = "Pump setting depth, at or above the interval, [ft].")]
            double pumpDepth,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Specific gravity of the fluid between the pump and the interval (water = 1), [dimensionless].")]
            double specificGravity)
        {
            // Works the other way for a chosen depth. In the same well, a pump at 6000 ft gives
            // 1500 − 0.433·2000 = 634 psi. A negative result is returned as is, without clamping.
            return SystemAnalysis.PumpSuctionPressure(
                reservoirDepth, flowingBottomholePressure, pumpDepth, specificGravity);
        }
    }
}
