namespace Mimebex.Engineering.AL.ESP;

/// <summary>
/// Pump-level hydraulics and efficiency.
/// Hydraulic horsepower from barrels per day uses the constant 135,771.43; a GPM
/// variant is also provided using the standard US oilfield constant 3960.
/// </summary>
public static class Pump
{
    /// <summary>GPM-based hydraulic horsepower constant: <c>HHP = Q[gpm] * H[ft] * SG / 3960</c>.</summary>
    public const double HydraulicHpConstantGpm = 3960.0;

    /// <summary>Imperial hydraulic horsepower constant: <c>HHP = Q[bpd] * H[ft] * SG / 135,771.42857142858</c>.</summary>
    public const double HydraulicHpConstant = 135_771.42857142858;

    /// <summary>
    /// Imperial hydraulic horsepower: <c>HHP = Q[bpd] * H[ft] * SG / 135,771.42857142858</c>.
    /// </summary>
    /// <returns>Hydraulic (water) horsepower.</returns>
    /// <param name="flowRate">Flow rate in barrels per day.</param>
    /// <param name="totalDynamicHead">Total dynamic head in feet.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0).</param>
    public static double HydraulicHorsepower(double flowRate, double totalDynamicHead, double specificGravity)
    {
        // The constant is 3960 * 1440 / 42, i.e. the GPM constant rescaled to barrels per day.
        // 1000 bpd at 5000 ft and SG 1.0 gives 36.83 hp.
        return flowRate * totalDynamicHead * specificGravity / HydraulicHpConstant;
    }

    /// <summary>
    /// GPM-based hydraulic horsepower: <c>HHP = Q[gpm] * H[ft] * SG / 3960</c>.
    /// Standard US oilfield formula, equivalent to <see cref="HydraulicHorsepower"/> with 1 gpm = 34.2857 bpd.
    /// </summary>
    /// <returns>Hydraulic (water) horsepower.</returns>
    /// <param name="flowRateGpm">Flow rate in US gallons per minute.</param>
    /// <param name="totalDynamicHead">Total dynamic head in feet.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0).</param>
    public static double HydraulicHorsepowerGpm(double flowRateGpm, double totalDynamicHead, double specificGravity)
    {
        // The same duty point expressed as 29.17 gpm gives the same 36.83 hp as the bpd form.
        return flowRateGpm * totalDynamicHead * specificGravity / HydraulicHpConstantGpm;
    }

    /// <summary>
    /// Brake (shaft) horsepower delivered by the pump: <c>BHP = HHP / efficiency</c>; the inverse of
    /// <see cref="Efficiency"/>.
    /// </summary>
    /// <returns>Brake (shaft) horsepower.</returns>
    /// <param name="hydraulicHorsepower">Hydraulic horsepower.</param>
    /// <param name="efficiency">Pump efficiency as a fraction in (0, 1].</param>
    public static double BrakeHorsepower(double hydraulicHorsepower, double efficiency)
    {
        // Efficiency must be a fraction, so a percentage such as 65 is rejected rather than read
        // as 0.65.
        if (efficiency <= 0 || efficiency > 1)
        {
            throw new ArgumentException("Efficiency must be between 0 (exclusive) and 1 (inclusive).", nameof(efficiency));
        }
        // 36.83 hp at efficiency 0.6 gives 61.4 BHP.
        return hydraulicHorsepower / efficiency;
    }

    /// <summary>
    /// Brake (shaft) horsepower for a full flow/head duty point: <c>BHP = HHP(Q, TDH, SG) / efficiency</c>.
    /// </summary>
    /// <returns>Brake (shaft) horsepower.</returns>
    /// <param name="flowRate">Flow rate in barrels per day.</param>
    /// <param name="totalDynamicHead">Total dynamic head in feet.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0).</param>
    /// <param name="efficiency">Pump efficiency as a fraction in (0, 1].</param>
    public static double BrakeHorsepowerFromRate(
        double flowRate, double totalDynamicHead, double specificGravity, double efficiency
    ) => BrakeHorsepower(HydraulicHorsepower(flowRate, totalDynamicHead, specificGravity), efficiency);

    /// <summary>
    /// Number of stages needed to overcome a given total dynamic head: enough whole stages that
    /// <c>stages * headPerStage >= totalDynamicHead</c>. Returns 0 for a zero total dynamic head;
    /// a negative total dynamic head is an error.
    /// </summary>
    /// <returns>Number of whole stages, 0 when total dynamic head is zero.</returns>
    /// <param name="totalDynamicHead">Total dynamic head to overcome, in feet; must be non-negative.</param>
    /// <param name="headPerStage">Head produced by a single stage, in feet; must be greater than zero.</param>
    public static int StagesRequired(double totalDynamicHead, double headPerStage)
    {
        if (headPerStage <= 0)
        {
            throw new ArgumentException("Head per stage must be greater than zero.", nameof(headPerStage));
        }
        if (totalDynamicHead < 0)
        {
            throw new ArgumentException("Total dynamic head must be non-negative.", nameof(totalDynamicHead));
        }
        // Rounds up so that the stack meets the head. 5000 / 24.5 = 204.08 gives 205 stages, and
        // zero head gives 0.
        return (int)Math.Ceiling(totalDynamicHead / headPerStage);
    }

    /// <summary>
    /// Exact (possibly fractional) number of stages: <c>totalDynamicHead / headPerStage</c>.
    /// </summary>
    /// <returns>Fractional number of stages.</returns>
    /// <param name="totalDynamicHead">Total dynamic head to overcome, in feet.</param>
    /// <param name="headPerStage">Head produced by a single stage, in feet; must be greater than zero.</param>
    public static double StagesExact(double totalDynamicHead, double headPerStage)
    {
        if (headPerStage <= 0)
        {
            throw new ArgumentException("Head per stage must be greater than zero.", nameof(headPerStage));
        }
        if (totalDynamicHead < 0)
        {
            throw new ArgumentException("Total dynamic head must be non-negative.", nameof(totalDynamicHead));
        }
        // The checks match StagesRequired but the result is not rounded: 5000 / 24.5 returns
        // 204.08.
        return totalDynamicHead / headPerStage;
    }

    /// <summary>Total pump head given a stage count and the head each stage produces.</summary>
    /// <returns>Total pump head in feet.</returns>
    /// <param name="stages">Number of stages.</param>
    /// <param name="headPerStage">Head produced by a single stage, in feet.</param>
    public static double TotalHead(int stages, double headPerStage) => stages * headPerStage;

    /// <summary>Total pump power given a stage count and the brake horsepower each stage consumes.</summary>
    /// <returns>Total pump power in horsepower.</returns>
    /// <param name="stages">Number of stages.</param>
    /// <param name="powerPerStage">Brake horsepower consumed by a single stage.</param>
    public static double TotalPower(int stages, double powerPerStage) => stages * powerPerStage;

    /// <summary>
    /// Pump efficiency as the ratio of delivered hydraulic horsepower to consumed brake horsepower.
    /// </summary>
    /// <returns>Efficiency as a fraction.</returns>
    /// <param name="hydraulicHorsepower">Hydraulic horsepower delivered to the fluid.</param>
    /// <param name="brakeHorsepower">Brake horsepower consumed by the pump.</param>
    public static double Efficiency(double hydraulicHorsepower, double brakeHorsepower)
    {
        if (brakeHorsepower <= 0)
        {
            throw new ArgumentException("Brake horsepower must be greater than zero.", nameof(brakeHorsepower));
        }
        // The result is not range-checked, so inconsistent inputs can return a value above 1.
        return hydraulicHorsepower / brakeHorsepower;
    }

    /// <summary>
    /// Discharge pressure of the pump: intake pressure plus the developed pressure
    /// for the pump's head, using the same specific-gravity convention as <see cref="Head.ToPressure"/>:
    /// <c>discharge = intake + (totalHead * SG / 2.31)</c>.
    /// </summary>
    /// <returns>Pump discharge pressure in pounds per square inch.</returns>
    /// <param name="intakePressure">Pump intake pressure in pounds per square inch.</param>
    /// <param name="stages">Number of pump stages.</param>
    /// <param name="headPerStage">Head produced by a single stage, in feet.</param>
    /// <param name="specificGravity">Fluid specific gravity (water = 1.0).</param>
    public static double DischargePressure(double intakePressure, int stages, double headPerStage, double specificGravity)
    {
        // The stage count is not validated. 205 stages * 24.5 ft = 5022.5 ft.
        var totalHead = TotalHead(stages, headPerStage);
        // ToPressure rejects SG <= 0. At SG 0.9, 5022.5 ft adds 1956.8 psi to the intake pressure.
        var deltaP = Head.ToPressure(totalHead, specificGravity);
        return intakePressure + deltaP;
    }

    /// <summary>
    /// Composite specific gravity of a water-oil mixture given its water cut fraction:
    /// <c>SG_composite = SG_oil * (1 - waterCut) + SG_water * waterCut</c>.
    /// </summary>
    /// <returns>Composite specific gravity of the mixture.</returns>
    /// <param name="oilSpecificGravity">Oil specific gravity.</param>
    /// <param name="waterSpecificGravity">Water specific gravity.</param>
    /// <param name="waterCut">Water cut as a fraction in [0, 1].</param>
    public static double CompositeSpecificGravity(double oilSpecificGravity, double waterSpecificGravity, double waterCut)
    {
        if (waterCut < 0 || waterCut > 1)
        {
            throw new ArgumentException("Water cut must be between 0 and 1.", nameof(waterCut));
        }
        // Linear blend by water cut. Oil SG 0.85, water SG 1.07 and water cut 0.6 give 0.34 +
        // 0.642 = 0.982.
        return (oilSpecificGravity * (1.0 - waterCut)) + (waterSpecificGravity * waterCut);
    }

    /// <summary>Converts API gravity (degrees) to specific gravity: <c>SG = 141.5 / (131.5 + API)</c>.</summary>
    /// <returns>Specific gravity.</returns>
    /// <param name="apiGravity">API gravity in degrees.</param>
    public static double ApiToSpecificGravity(double apiGravity) => 141.5 / (131.5 + apiGravity);

    /// <summary>Converts specific gravity to API gravity (degrees): <c>API = 141.5 / SG - 131.5</c>.</summary>
    /// <returns>API gravity in degrees.</returns>
    /// <param name="specificGravity">Specific gravity (water = 1.0); must be greater than zero.</param>
    public static double SpecificGravityToApi(double specificGravity)
    {
        if (specificGravity <= 0)
        {
            throw new ArgumentException("Specific gravity must be greater than zero.", nameof(specificGravity));
        }
        // SG 0.85 gives 166.47 - 131.5 = 34.97 degrees API.
        return (141.5 / specificGravity) - 131.5;
    }
}
