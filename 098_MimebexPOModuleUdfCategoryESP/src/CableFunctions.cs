/*
 * Sends each cable calculation from the worksheet to the matching method of
 * Engineering.AL.ESP.Cable and returns that result. None of these methods keeps state or checks
 * its input, so ranges, zero lengths and unknown material names are handled, if at all, by the
 * called methods. The functions chain through their units. A resistance in ohm/1000 ft from
 * PO.ESP.Cable.Resistance fits the R input of Vdrop and PowerLoss. A drop in volts feeds
 * Vdrop.Pct, Vsurface and Vmotor, the percentage feeds Vdrop.Status, and the kW loss feeds
 * PowerLoss.Pct.
 */
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.ESP;

/// <summary>
/// Electric cable calculation functions for ESP systems.
/// </summary>
public static class CableFunctions
{
    [ExcelUDF(UnicodeName = "PO.ESP.Cable.Resistance", Description = "Returns cable resistance at temperature, [ohm/1000 ft].")]
    public static double CableResistance(
        [ExcelUDFParameter(UnicodeName = "AWG", Description = "Cable size (1, 2, 4, 6, etc.).")] int awgSize,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Cable temperature, [degF].")] double temperature,
        [ExcelUDFParameter(UnicodeName = "material", Description = "'copper' or 'aluminum'.")] string material)
    {
        // The material text is passed on exactly as the caller typed it. This wrapper does not
        // trim it, change its case or check it against the two names in the parameter description.
        return Engineering.AL.ESP.Cable.Resistance(awgSize, temperature, material);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.Vdrop", Description = "Calculates voltage drop in ESP cable (3-phase), [V].")]
    public static double CableVoltageDrop(
        [ExcelUDFParameter(UnicodeName = "I", Description = "Motor current, [A].")] double current,
        [ExcelUDFParameter(UnicodeName = "length", Description = "Cable length (one-way), [ft].")] double cableLength,
        [ExcelUDFParameter(UnicodeName = "R", Description = "Cable resistance, [ohm/1000 ft].")] double resistancePerKft)
    {
        // R is per 1000 ft, so the output of PO.ESP.Cable.Resistance can go straight in. Length is
        // the one-way run, and the three arguments keep their declared order.
        return Engineering.AL.ESP.Cable.VoltageDrop(current, cableLength, resistancePerKft);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.Vdrop.Full", Description = "Complete voltage drop calculation, [V].")]
    public static double CableVoltageDropFull(
        [ExcelUDFParameter(UnicodeName = "HP", Description = "Motor horsepower, [hp].")] double motorHp,
        [ExcelUDFParameter(UnicodeName = "V_motor", Description = "Motor voltage, [V].")] double motorVoltage,
        [ExcelUDFParameter(UnicodeName = "efficiency", Description = "Motor efficiency, [fraction].")] double motorEfficiency,
        [ExcelUDFParameter(UnicodeName = "PF", Description = "Power factor, [fraction].")] double powerFactor,
        [ExcelUDFParameter(UnicodeName = "AWG", Description = "Cable gauge.")] int cableAwg,
        [ExcelUDFParameter(UnicodeName = "length", Description = "Cable length, [ft].")] double cableLength,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Average cable temperature, [degF].")] double cableTemp)
    {
        // Unlike PO.ESP.Cable.Resistance, this call fixes the material to copper and gives the
        // worksheet no parameter for it. An aluminum cable cannot be sized through this function.
        // The other seven inputs pass through in declared order.
        return Engineering.AL.ESP.Cable.VoltageDropFull(motorHp, motorVoltage, motorEfficiency, powerFactor, cableAwg, cableLength, cableTemp, "copper");
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.Vdrop.Pct", Description = "Calculates voltage drop as percentage, [%].")]
    public static double CableVoltageDropPercent(
        [ExcelUDFParameter(UnicodeName = "V_drop", Description = "Voltage drop, [V].")] double voltageDrop,
        [ExcelUDFParameter(UnicodeName = "V_motor", Description = "Motor voltage, [V].")] double motorVoltage)
    {
        // Pass the drop from Vdrop or Vdrop.Full together with the same motor voltage used there.
        // The result is in percent and is the input PO.ESP.Cable.Vdrop.Status expects.
        return Engineering.AL.ESP.Cable.VoltageDropPercent(voltageDrop, motorVoltage);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.Vdrop.Status", Description = "Returns voltage drop status.")]
    public static string CableVoltageDropStatus(
        [ExcelUDFParameter(UnicodeName = "V_drop_pct", Description = "Voltage drop percentage, [%].")] double voltageDropPercent)
    {
        // The input is a percentage, not a fraction, so a five percent drop is passed as 5, not
        // 0.05.
        return Engineering.AL.ESP.Cable.VoltageDropStatus(voltageDropPercent);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.MinSize", Description = "Determines minimum cable size for voltage drop limit, [AWG].")]
    public static int CableMinSize(
        [ExcelUDFParameter(UnicodeName = "I", Description = "Motor current, [A].")] double current,
        [ExcelUDFParameter(UnicodeName = "length", Description = "Cable length, [ft].")] double length,
        [ExcelUDFParameter(UnicodeName = "V_drop_max", Description = "Maximum allowable voltage drop, [V].")] double maxDrop,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Cable temperature, [degF].")] double temperature)
    {
        // Material is fixed to copper here, as in Vdrop.Full. maxDrop is an absolute limit in
        // volts, so a percentage limit must be turned into volts first: 5 % of a 2,000 V motor
        // gives 100 V.
        return Engineering.AL.ESP.Cable.MinimumSize(current, length, maxDrop, temperature, "copper");
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.PowerLoss", Description = "Calculates power loss in cable, [kW].")]
    public static double CablePowerLoss(
        [ExcelUDFParameter(UnicodeName = "I", Description = "Motor current, [A].")] double current,
        [ExcelUDFParameter(UnicodeName = "length", Description = "Cable length, [ft].")] double cableLength,
        [ExcelUDFParameter(UnicodeName = "R", Description = "Cable resistance, [ohm/1000 ft].")] double resistancePerKft)
    {
        // Takes the same three inputs as Vdrop in the same order, so one current, length and
        // resistance set can drive both functions.
        return Engineering.AL.ESP.Cable.PowerLoss(current, cableLength, resistancePerKft);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.PowerLoss.Pct", Description = "Calculates power loss as percentage of motor power, [%].")]
    public static double CablePowerLossPercent(
        [ExcelUDFParameter(UnicodeName = "P_loss", Description = "Power loss, [kW].")] double powerLossKw,
        [ExcelUDFParameter(UnicodeName = "HP", Description = "Motor horsepower, [hp].")] double motorHorsepower)
    {
        // The loss arrives in kW and the motor size in hp. This wrapper converts neither and
        // passes both on as given.
        return Engineering.AL.ESP.Cable.PowerLossPercent(powerLossKw, motorHorsepower);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.Vsurface", Description = "Calculates required surface voltage, [V].")]
    public static double CableSurfaceVoltage(
        [ExcelUDFParameter(UnicodeName = "V_motor", Description = "Motor voltage, [V].")] double motorVoltage,
        [ExcelUDFParameter(UnicodeName = "V_drop", Description = "Voltage drop, [V].")] double voltageDrop)
    {
        // Pairs with PO.ESP.Cable.Vmotor below. This one goes from motor voltage and drop to
        // surface voltage, and Vmotor goes from surface voltage and the same drop back to the
        // motor end.
        return Engineering.AL.ESP.Cable.RequiredSurfaceVoltage(motorVoltage, voltageDrop);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.Vmotor", Description = "Calculates voltage at motor terminals, [V].")]
    public static double CableVoltageAtMotor(
        [ExcelUDFParameter(UnicodeName = "V_surface", Description = "Surface voltage, [V].")] double surfaceVoltage,
        [ExcelUDFParameter(UnicodeName = "V_drop", Description = "Voltage drop, [V].")] double voltageDrop)
    {
        return Engineering.AL.ESP.Cable.VoltageAtMotor(surfaceVoltage, voltageDrop);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.Temperature", Description = "Estimates cable temperature with current, [degF].")]
    public static double CableTemperature(
        [ExcelUDFParameter(UnicodeName = "T_ambient", Description = "Ambient temperature, [degF].")] double ambientTemperature,
        [ExcelUDFParameter(UnicodeName = "I", Description = "Current, [A].")] double current,
        [ExcelUDFParameter(UnicodeName = "AWG", Description = "Cable size.")] int awgSize)
    {
        // The result is in degF, the unit of the T inputs of Resistance and MinSize, so it can be
        // fed back into them.
        return Engineering.AL.ESP.Cable.EstimateCableTemperature(ambientTemperature, current, awgSize);
    }

    [ExcelUDF(UnicodeName = "PO.ESP.Cable.CrossSection", Description = "Returns cable cross-sectional area, [kcmil].")]
    public static double CableCrossSection(
        [ExcelUDFParameter(UnicodeName = "AWG", Description = "Cable size.")] int awgSize)
    {
        // The integer AWG size is the only input, and the result is in kcmil.
        return Engineering.AL.ESP.Cable.CrossSectionalArea(awgSize);
    }
}
