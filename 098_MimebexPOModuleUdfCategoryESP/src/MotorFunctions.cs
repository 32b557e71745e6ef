/*
 * Exposes ten ESP motor calculations from the engineering library as Excel worksheet functions.
 * Each static method carries ExcelUDF metadata that gives the sheet-facing name and units. It
 * forwards its arguments unchanged, in declared order, to one matching Motor method and returns
 * that result with no validation, clamping or unit conversion here. Several results are shaped to
 * feed one another: a required brake horsepower and a motor rating give a load factor, which the
 * status function reads. Current from PO.ESP.Motor.Amps can feed the kW function.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.Engineering.AL.ESP;

namespace Mimebex.PO.Module.Udf.Category.ESP
{
    /// <summary>
    /// Holds no fields, so each function depends only on its arguments and worksheet cells can
    /// recalculate in any order.
    /// </summary>
    public static class MotorFunctions
    {
        [ExcelUDF(UnicodeName = "PO.ESP.Motor.RequiredHP",
                 Description = "Calculates minimum motor horsepower with safety factor, [hp].")]
        public static double MotorRequiredHp(
            [ExcelUDFParameter(UnicodeName = "BHP", Description = "Brake horsepower at pump, [hp].")]
            double brakeHorsepower,
            [ExcelUDFParameter(UnicodeName = "safety_factor", Description = "Safety margin, [dimensionless].")]
            double safetyFactor)
        {
            // Neither argument is checked here, so zero, negative or otherwise unusual inputs
            // reach the sheet as Motor.RequiredHorsepower handles them.
            return Motor.RequiredHorsepower(brakeHorsepower, safetyFactor);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Motor.Amps",
                 Description = "Calculates motor current draw (3-phase), [A].")]
        public static double MotorAmps(
            [ExcelUDFParameter(UnicodeName = "HP", Description = "Motor horsepower, [hp].")]
            double horsepower,
            [ExcelUDFParameter(UnicodeName = "voltage", Description = "Operating voltage, [V].")]
            double voltage,
            [ExcelUDFParameter(UnicodeName = "efficiency", Description = "Motor efficiency, [fraction].")]
            double efficiency,
            [ExcelUDFParameter(UnicodeName = "power_factor", Description = "Power factor, [fraction].")]
            double powerFactor)
        {
            // The order is horsepower, voltage, efficiency, power factor. Efficiency and power
            // factor are fractions, so 0.85 rather than 85, and the wrapper does not rescale
            // percentages.
            return Motor.CurrentDraw(horsepower, voltage, efficiency, powerFactor);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Motor.Amps.FromNameplate",
                 Description = "Calculates current from motor nameplate data, [A].")]
        public static double MotorAmpsFromNameplate(
            [ExcelUDFParameter(UnicodeName = "HP", Description = "Nameplate HP, [hp].")]
            double horsepower,
            [ExcelUDFParameter(UnicodeName = "V_nameplate", Description = "Nameplate voltage, [V].")]
            double nameplateVoltage,
            [ExcelUDFParameter(UnicodeName = "I_nameplate", Description = "Nameplate full-load amps, [A].")]
            double nameplateAmps,
            [ExcelUDFParameter(UnicodeName = "V_actual", Description = "Actual operating voltage, [V].")]
            double actualVoltage,
            [ExcelUDFParameter(UnicodeName = "load_fraction", Description = "Fraction of full load, [dimensionless].")]
            double loadFraction)
        {
            // Unlike MotorAmps, this takes nameplate amps, nameplate voltage, actual voltage and
            // load fraction instead of efficiency and power factor. All five pass through in
            // declared order.
            return Motor.CurrentFromNameplate(horsepower, nameplateVoltage, nameplateAmps, actualVoltage, loadFraction);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Motor.Temp.Rise",
                 Description = "Estimates motor temperature at operating conditions, [degF].")]
        public static double MotorTemperatureRise(
            [ExcelUDFParameter(UnicodeName = "T_fluid", Description = "Fluid temperature past motor, [degF].")]
            double fluidTemperature,
            [ExcelUDFParameter(UnicodeName = "HP", Description = "Motor HP, [hp].")]
            double horsepower,
            [ExcelUDFParameter(UnicodeName = "Q", Description = "Fluid flow rate past motor, [bbl/d].")]
            double flowRate,
            [ExcelUDFParameter(UnicodeName = "motor_OD", Description = "Motor outside diameter, [in].")]
            double motorOd)
        {
            // Flow past the motor is in bbl/d and the diameter is in inches. The description
            // reports an estimated motor temperature in degF, not a difference, whatever the
            // function name suggests.
            return Motor.TemperatureRise(fluidTemperature, horsepower, flowRate, motorOd);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Motor.Qcool",
                 Description = "Calculates minimum flow rate for motor cooling (1 ft/s past the motor housing), [bbl/d].")]
        public static double MotorCoolingRate(
            [ExcelUDFParameter(UnicodeName = "motor_OD", Description = "Motor outside diameter, [in].")]
            double motorOd,
            [ExcelUDFParameter(UnicodeName = "casing_ID", Description = "Casing inside diameter, [in].")]
            double casingId)
        {
            // Both diameters are inches, and the result is a rate in bbl/d, the same basis as the
            // Q input of PO.ESP.Motor.Temp.Rise, so the two can be compared on the sheet.
            return Motor.MinimumCoolingRate(motorOd, casingId);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Motor.LoadFactor",
                 Description = "Calculates motor load as fraction of rating, [dimensionless].")]
        public static double MotorLoadFactor(
            [ExcelUDFParameter(UnicodeName = "BHP_required", Description = "Required brake HP, [hp].")]
            double requiredBhp,
            [ExcelUDFParameter(UnicodeName = "motor_rating", Description = "Motor nameplate HP, [hp].")]
            double motorRating)
        {
            // The result is a fraction of the rating: 80 hp required on a 100 hp motor is 0.8.
            // That value is the input PO.ESP.Motor.Load.Status expects.
            return Motor.LoadFactor(requiredBhp, motorRating);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Motor.Load.Status",
                 Description = "Returns motor load status description.")]
        public static string MotorLoadStatus(
            [ExcelUDFParameter(UnicodeName = "load_factor", Description = "Motor load factor, [dimensionless].")]
            double loadFactor)
        {
            // Returns the library's text unchanged. The input is a fraction, so a load stated as a
            // percentage must be divided by 100 first.
            return Motor.LoadStatus(loadFactor);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Motor.PowerKW",
                 Description = "Calculates motor power consumption (3-phase), [kW].")]
        public static double MotorPowerKw(
            [ExcelUDFParameter(UnicodeName = "I", Description = "Motor current, [A].")]
            double current,
            [ExcelUDFParameter(UnicodeName = "V", Description = "Operating voltage, [V].")]
            double voltage,
            [ExcelUDFParameter(UnicodeName = "PF", Description = "Power factor, [fraction].")]
            double powerFactor)
        {
            // Takes current rather than horsepower, so the output of PO.ESP.Motor.Amps can be fed
            // in directly with the same voltage and power factor.
            return Motor.PowerKw(current, voltage, powerFactor);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Motor.Eff.AtLoad",
                 Description = "Estimates motor efficiency at partial load, [fraction].")]
        public static double MotorEfficiencyAtLoad(
            [ExcelUDFParameter(UnicodeName = "efficiency_nameplate", Description = "Nameplate efficiency, [fraction].")]
            double nameplateEfficiency,
            [ExcelUDFParameter(UnicodeName = "load_fraction", Description = "Fraction of full load, [dimensionless].")]
            double loadFraction)
        {
            // Both inputs are fractions. The partial-load estimate comes entirely from
            // Motor.EfficiencyAtLoad.
            return Motor.EfficiencyAtLoad(nameplateEfficiency, loadFraction);
        }

        [ExcelUDF(UnicodeName = "PO.ESP.Motor.V.Nearest",
                 Description = "Returns nearest standard ESP motor voltage, [V].")]
        public static int MotorNearestVoltage(
            [ExcelUDFParameter(UnicodeName = "V_calculated", Description = "Calculated voltage, [V].")]
            double calculatedVoltage)
        {
            // The int return means the sheet receives a whole voltage. Choosing the nearest
            // standard value happens inside Motor.NearestStandardVoltage.
            return Motor.NearestStandardVoltage(calculatedVoltage);
        }
    }
}
