/*
 * Wraps eleven ESP pump-sizing calculations from the engineering library as Excel functions. Each
 * one forwards its arguments unchanged, in order, to one Pump method and returns that result. On
 * the sheet they form a sizing chain: composite SG and flow give hydraulic horsepower, and pump
 * efficiency turns that into brake horsepower. TDH divided by head per stage gives a stage count.
 * The total-head, total-power and discharge-pressure functions take that count back as an int.
 * Flow units differ between entry points, bbl/d at intake conditions or US gpm, and must match the
 * function chosen.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.AL.ESP;

namespace Mimebex.PO.Module.Udf.Category.ESP
{
    /// <summary>
    /// Stateless, like the other function classes, so results depend only on the arguments of each
    /// call.
    /// </summary>
    public static class PumpFunctions
    {
        [ExcelUDF(UnicodeName = "PO.ESP.HydraulicHP",
                 Description = "Calculates theoretical hydraulic horsepower (bbl/d basis), [hp].")]
        public static double HydraulicHp(
            [ExcelUDFParameter(UnicodeName = "Q", Description = "Liquid rate at pump intake conditions, Qo·Bo + Qw·Bw, not stock-tank, [bbl/d].")]
            double flowRate,
            [ExcelUDFParameter(UnicodeName = "TDH", Description = "Total Dynamic Head, [ft].")]
            double totalDynamicHead,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")]
            double specificGravity)
        {
            // Q is in-situ liquid, so a stock-tank rate understates it. For example, 800 STB/d of
            // oil at Bo 1.2 plus 200 bbl/d of water at Bw 1.0 gives 960 + 200 = 1160 bbl/d.
            return Pump.HydraulicHorsepower(flowRate, totalDynamicHead, specificGravity);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.HydraulicHP.GPM",
                 Description = "Calculates theoretical hydraulic horsepower (gpm basis), [hp].")]
        public static double HydraulicHpGpm(
            [ExcelUDFParameter(UnicodeName = "Q", Description = "Liquid flow rate, [gal[US]/min].")]
            double flowRateGpm,
            [ExcelUDFParameter(UnicodeName = "TDH", Description = "Total Dynamic Head, [ft].")]
            double totalDynamicHead,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")]
            double specificGravity)
        {
            // Takes the same inputs as HydraulicHp, but the rate is in US gallons per minute. One
            // bbl/d is 42/1440 gpm, so 1000 bbl/d is about 29.2 gpm.
            return Pump.HydraulicHorsepowerGpm(flowRateGpm, totalDynamicHead, specificGravity);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.BrakeHP",
                 Description = "Calculates brake horsepower accounting for pump efficiency, [hp].")]
        public static double BrakeHp(
            [ExcelUDFParameter(UnicodeName = "HP_hyd", Description = "Hydraulic horsepower, [hp].")]
            double hydraulicHorsepower,
            [ExcelUDFParameter(UnicodeName = "efficiency", Description = "Pump efficiency, [fraction].")]
            double efficiency)
        {
            // Efficiency is a fraction. A zero or a percentage value passes straight through to
            // Pump.BrakeHorsepower without any check here.
            return Pump.BrakeHorsepower(hydraulicHorsepower, efficiency);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.BrakeHP.FromRate",
                 Description = "Calculates brake horsepower directly from rate and head, [hp].")]
        public static double BrakeHpFromRate(
            [ExcelUDFParameter(UnicodeName = "Q", Description = "Liquid rate at pump intake conditions, Qo·Bo + Qw·Bw, not stock-tank, [bbl/d].")]
            double flowRate,
            [ExcelUDFParameter(UnicodeName = "TDH", Description = "Total Dynamic Head, [ft].")]
            double totalDynamicHead,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")]
            double specificGravity,
            [ExcelUDFParameter(UnicodeName = "efficiency", Description = "Pump efficiency, [fraction].")]
            double efficiency)
        {
            // Combines the three inputs of HydraulicHp with the efficiency input of BrakeHp, so
            // the sheet gets brake horsepower from rate and head in one cell.
            return Pump.BrakeHorsepowerFromRate(flowRate, totalDynamicHead, specificGravity, efficiency);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Stages",
                 Description = "Calculates required number of pump stages (rounded up), [stages].")]
        public static int Stages(
            [ExcelUDFParameter(UnicodeName = "TDH", Description = "Total Dynamic Head required, [ft].")]
            double totalDynamicHead,
            [ExcelUDFParameter(UnicodeName = "head_per_stage", Description = "Head per stage at design rate, [ft/stage].")]
            double headPerStage)
        {
            // Returns an int because the count is rounded up. For example, 5000 ft at 45 ft/stage
            // is 111.1 exactly, which is reported as 112 stages.
            return Pump.StagesRequired(totalDynamicHead, headPerStage);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Stages.Actual",
                 Description = "Returns exact (non-rounded) stage count for sensitivity analysis, [stages].")]
        public static double StagesActual(
            [ExcelUDFParameter(UnicodeName = "TDH", Description = "Total Dynamic Head required, [ft].")]
            double totalDynamicHead,
            [ExcelUDFParameter(UnicodeName = "head_per_stage", Description = "Head per stage at design rate, [ft/stage].")]
            double headPerStage)
        {
            // Gives the unrounded ratio behind PO.ESP.Stages, 111.1 in the example above. This
            // shows how close a design sits to needing another stage.
            return Pump.StagesExact(totalDynamicHead, headPerStage);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Pump.TotalHead",
                 Description = "Calculates total head from number of stages, [ft].")]
        public static double PumpTotalHead(
            [ExcelUDFParameter(UnicodeName = "stages", Description = "Number of stages.")]
            int stages,
            [ExcelUDFParameter(UnicodeName = "head_per_stage", Description = "Head per stage, [ft/stage].")]
            double headPerStage)
        {
            // Takes the int stage count that PO.ESP.Stages produces, paired with head per stage in
            // feet.
            return Pump.TotalHead(stages, headPerStage);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Pump.TotalPower",
                 Description = "Calculates total power from number of stages, [hp].")]
        public static double PumpTotalPower(
            [ExcelUDFParameter(UnicodeName = "stages", Description = "Number of stages.")]
            int stages,
            [ExcelUDFParameter(UnicodeName = "power_per_stage", Description = "Power per stage, [hp/stage].")]
            double powerPerStage)
        {
            // Power per stage is in hp/stage, so the result is in hp for the whole pump.
            return Pump.TotalPower(stages, powerPerStage);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Pump.Efficiency",
                 Description = "Calculates pump efficiency from hydraulic and brake HP, [fraction].")]
        public static double PumpEfficiency(
            [ExcelUDFParameter(UnicodeName = "HP_hyd", Description = "Hydraulic horsepower, [hp].")]
            double hydraulicHorsepower,
            [ExcelUDFParameter(UnicodeName = "BHP", Description = "Brake horsepower, [hp].")]
            double brakeHorsepower)
        {
            // The argument order is hydraulic horsepower first, then brake horsepower, which is
            // the output of BrakeHp.
            return Pump.Efficiency(hydraulicHorsepower, brakeHorsepower);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Pump.Pdis",
                 Description = "Calculates pump discharge pressure, [psi].")]
        public static double PumpDischargePressure(
            [ExcelUDFParameter(UnicodeName = "PIP", Description = "Pump intake pressure, [psi].")]
            double intakePressure,
            [ExcelUDFParameter(UnicodeName = "stages", Description = "Number of pump stages.")]
            int stages,
            [ExcelUDFParameter(UnicodeName = "head_per_stage", Description = "Head per stage, [ft/stage].")]
            double headPerStage,
            [ExcelUDFParameter(UnicodeName = "SG", Description = "Fluid specific gravity, [dimensionless].")]
            double specificGravity)
        {
            // Takes the same stages and head-per-stage pair as PumpTotalHead, plus intake pressure
            // in psi and SG. The SG relates the developed head to pressure.
            return Pump.DischargePressure(intakePressure, stages, headPerStage, specificGravity);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Pump.SG.Mix",
                 Description = "Calculates composite SG for oil-water mixture, [dimensionless].")]
        public static double PumpCompositeSg(
            [ExcelUDFParameter(UnicodeName = "SG_oil", Description = "Oil specific gravity, [dimensionless].")]
            double oilSg,
            [ExcelUDFParameter(UnicodeName = "SG_water", Description = "Water specific gravity, [dimensionless].")]
            double waterSg,
            [ExcelUDFParameter(UnicodeName = "watercut", Description = "Water cut, [fraction].")]
            double waterCut)
        {
            // Water cut is a fraction of liquid, so 0.6 rather than 60. The result can feed every
            // SG parameter in this file.
            return Pump.CompositeSpecificGravity(oilSg, waterSg, waterCut);
        }
    }
}
