/*
 * Provides three Excel entry points for total dynamic head, the head the pump functions divide by
 * head per stage to size stages. Each forwards its arguments unchanged, in declared order, to one
 * TotalDynamicHead method. The basic form takes pump intake pressure directly. The full form
 * instead takes reservoir pressure, productivity index, rate and submergence, and by its
 * description works out intake pressure from inflow. Net lift gives only the vertical part.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.AL.ESP;

namespace Mimebex.PO.Module.Udf.Category.ESP
{
    /// <summary>
    /// Stateless, so each function reads only its own arguments.
    /// </summary>
    public static class TdhFunctions
    {
        [ExcelUDF(UnicodeName = "PO.ESP.TDH",
                 Description = "Calculates Total Dynamic Head for ESP sizing, [ft].")]
        public static double Tdh(
            [ExcelUDFParameter(UnicodeName = "TVD_pump", Description = "True vertical depth to pump intake, [ft].")]
            double pumpTvd,
            [ExcelUDFParameter(UnicodeName = "WHP", Description = "Wellhead pressure, [psi].")]
            double wellheadPressure,
            [ExcelUDFParameter(UnicodeName = "PIP", Description = "Pump intake pressure, [psi].")]
            double pumpIntakePressure,
            [ExcelUDFParameter(UnicodeName = "friction_head", Description = "Tubing friction losses as head, [ft].")]
            double frictionHead,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")]
            double specificGravity)
        {
            // Wellhead and intake pressures are in psi, while friction head is already in feet.
            // The result of PO.ESP.System.Hfric can therefore supply friction_head directly.
            return TotalDynamicHead.Calculate(pumpTvd, wellheadPressure, pumpIntakePressure, frictionHead, specificGravity);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.TDH.Full",
                 Description = "Extended TDH calculation with IPR-based PIP, [ft].")]
        public static double TdhDetailed(
            [ExcelUDFParameter(UnicodeName = "TVD_pump", Description = "True vertical depth to pump, [ft].")]
            double pumpTvd,
            [ExcelUDFParameter(UnicodeName = "WHP", Description = "Wellhead pressure, [psi].")]
            double wellheadPressure,
            [ExcelUDFParameter(UnicodeName = "P_res", Description = "Reservoir pressure, [psi].")]
            double reservoirPressure,
            [ExcelUDFParameter(UnicodeName = "PI", Description = "Productivity index, [STB/(psi.d)].")]
            double productivityIndex,
            [ExcelUDFParameter(UnicodeName = "Q", Description = "Production rate, [STB/d].")]
            double flowRate,
            [ExcelUDFParameter(UnicodeName = "submergence", Description = "Fluid column above pump intake, [ft].")]
            double submergence,
            [ExcelUDFParameter(UnicodeName = "friction_head", Description = "Tubing friction losses, [ft].")]
            double frictionHead,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")]
            double specificGravity)
        {
            // Passes eight arguments by position across three lines. Their order must match
            // CalculateDetailed, so adding or reordering a parameter here must be mirrored in this
            // call.
            return TotalDynamicHead.CalculateDetailed(
                pumpTvd, wellheadPressure, reservoirPressure,
                productivityIndex, flowRate, submergence,
                frictionHead, specificGravity);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.TDH.NetLift",
                 Description = "Calculates net vertical lift (pump depth minus fluid level), [ft].")]
        public static double TdhNetLift(
            [ExcelUDFParameter(UnicodeName = "TVD_pump", Description = "Pump setting depth (TVD), [ft].")]
            double pumpTvd,
            [ExcelUDFParameter(UnicodeName = "DFL", Description = "Dynamic fluid level, [ft].")]
            double dynamicFluidLevel)
        {
            // Following the description, a pump at 6000 ft with the fluid level at 4500 ft gives
            // 1500 ft of net lift. Both values are depths in feet.
            return TotalDynamicHead.NetLift(pumpTvd, dynamicFluidLevel);
        }
    }
}
