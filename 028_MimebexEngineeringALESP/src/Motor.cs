using MathNet.Numerics.LinearAlgebra.Complex;
using System;
using System.Linq;

namespace Mimebex.Engineering.AL.ESP
{
    /// <summary>
    /// Sizing, electrical, cooling and loading estimates for an ESP motor. Power is converted at
    /// 746 W per hp.
    /// </summary>
    public static class Motor
    {
        #region Physical Constants

        /// <summary>Horsepower equivalent in watts</summary>
        public const double WattsPerHp = 746.0;

        public const double Sqrt3 = 1.7320508075688772;

        #endregion

        #region Motor Sizing Calculations

        /// <summary>
        /// Calculate required motor horsepower based on pump horsepower and service factor
        /// </summary>
        /// <param name="brakeHorsepower">Pump brake horsepower (BHP)</param>
        /// <param name="safetyFactor">Service factor (1.0 - 1.2 typical)</param>
        /// <returns>Required motor horsepower (HP)</returns>
        public static double RequiredHorsepower(double brakeHorsepower, double safetyFactor = 1.10)
        {
            // A factor below 1 would size the motor under the pump load. Example: 80 BHP × 1.10 =
            // 88 hp.
            if (safetyFactor < 1.0)
                throw new ArgumentException("Safety factor must be at least 1.0.", nameof(safetyFactor));

            return brakeHorsepower * safetyFactor;
        }

        #endregion

        #region Motor Electrical Characteristics

        /// <summary>
        /// Calculate motor current from horsepower (three-phase)
        /// </summary>
        /// <param name="horsepower">Motor horsepower (HP)</param>
        /// <param name="voltage">Motor voltage (V)</param>
        /// <param name="motorEfficiency">Motor efficiency (0-1)</param>
        /// <param name="powerFactor">Motor power factor (0-1)</param>
        /// <returns>Motor current (A)</returns>
        public static double CurrentDraw(double horsepower, double voltage, double motorEfficiency, double powerFactor)
        {
            if (voltage <= 0)
                throw new ArgumentException("Voltage must be greater than zero.", nameof(voltage));
            if (motorEfficiency <= 0 || motorEfficiency > 1)
                throw new ArgumentException("Motor efficiency must be between 0 (exclusive) and 1.", nameof(motorEfficiency));
            if (powerFactor <= 0 || powerFactor > 1)
                throw new ArgumentException("Power factor must be between 0 (exclusive) and 1.", nameof(powerFactor));

            // Example: 100 hp, 2400 V, 0.90 efficiency, 0.85 power factor gives 74 600 / 3180 ≈
            // 23.5 A. Horsepower itself is not range-checked.
            return (horsepower * WattsPerHp) / (Sqrt3 * voltage * motorEfficiency * powerFactor);
        }

        /// <summary>
        /// Calculate motor current from nameplate data
        /// </summary>
        /// <param name="nameplateHorsepower">Motor nameplate horsepower</param>
        /// <param name="nameplateVoltage">Motor nameplate voltage</param>
        /// <param name="nameplateAmps">Motor nameplate amperage</param>
        /// <param name="actualVoltage">Motor operating voltage</param>
        /// <param name="loadFraction">Motor load fraction (0-1)</param>
        /// <returns>Motor current (A)</returns>
        public static double CurrentFromNameplate(
            double nameplateHorsepower,
            double nameplateVoltage,
            double nameplateAmps,
            double actualVoltage,
            double loadFraction)
        {
            if (actualVoltage <= 0)
                throw new ArgumentException("Actual voltage must be greater than zero.", nameof(actualVoltage));

            // At fixed load, current scales inversely with voltage. Example: 50 A nameplate at
            // 2400 V run at 2300 V and 0.8 load gives 50 × 1.043 × 0.8 ≈ 41.7 A.
            double voltageRatio = nameplateVoltage / actualVoltage;
            return nameplateAmps * voltageRatio * loadFraction;
        }

        /// <summary>
        /// Calculate motor winding temperature rise
        /// Simplified model based on fluid flow past motor
        /// </summary>
        /// <param name="fluidTemperature">Production fluid temperature (°F)</param>
        /// <param name="horsepower">Motor horsepower (HP)</param>
        /// <param name="flowRate">Fluid flow rate (bbl/day)</param>
        /// <param name="motorOd">Motor outer diameter (in)</param>
        /// <returns>Estimated winding temperature (°F)</returns>
        public static double TemperatureRise(double fluidTemperature, double horsepower, double flowRate, double motorOd)
        {
            // A non-positive flow or diameter returns a fixed 100°F rise rather than throwing.
            if (flowRate <= 0 || motorOd <= 0)
                return fluidTemperature + 100; // Conservative default

            // Rough approximation based on heat dissipation
            // Temperature rise increases with horsepower, decreases with flow rate
            double flowVelocity = flowRate / (Math.PI * motorOd * motorOd / 4); // bbl/day per sq in
            // The multiplier falls from 1.5 to 0.5 as the ratio reaches 100 and stays at 0.5 above
            // it. Example: 100 hp, 4.56 in OD (16.33 sq in), 1000 bbl/day gives a ratio of 61.2
            // and a rise of 50 × 0.888 ≈ 44°F.
            double estimatedRise = (horsepower * 0.5) * (1.5 - Math.Min(1.0, flowVelocity / 100));

            return fluidTemperature + estimatedRise;
        }

        /// <summary>
        /// Calculate minimum required cooling flow rate
        /// </summary>
        /// <param name="motorOd">Motor outer diameter (in)</param>
        /// <param name="casingId">Casing inner diameter (in)</param>
        /// <returns>Minimum flow rate (bbl/day)</returns>
        public static double MinimumCoolingRate(double motorOd, double casingId)
        {
            // Equal diameters are rejected too, since they leave no annulus for flow.
            if (casingId <= motorOd)
                throw new ArgumentException("Casing ID must be greater than motor OD.", nameof(casingId));

            // Flow area between casing and motor
            double area = (Math.PI * (casingId * casingId - motorOd * motorOd) / 4) / 144; // ft²

            // Minimum velocity for adequate cooling
            double minVelocity = 1.0; // ft/sec

            // Convert to bbl/day
            double minFlowBblPerSec = area * minVelocity;
            // Area × 1 ft/s gives ft³/s, then × 86 400 s/day ÷ 5.615 ft³/bbl gives bbl/day.
            // Example: 6.276 in casing around a 4.56 in motor gives 0.1014 ft² and about 1561
            // bbl/day.
            double minFlowBblPerDay = minFlowBblPerSec * 86400 / 5.615;

            return minFlowBblPerDay;
        }

        #endregion

        #region Motor Loading Analysis

        /// <summary>
        /// Calculate motor load factor (percent of rated power)
        /// </summary>
        /// <param name="requiredBhp">Required brake horsepower</param>
        /// <param name="motorRating">Motor nameplate rating (HP)</param>
        public static double LoadFactor(double requiredBhp, double motorRating)
        {
            if (motorRating <= 0)
                throw new ArgumentException("Motor rating must be greater than zero.", nameof(motorRating));

            // This is a ratio, not a percent; 1.0 means exactly nameplate.
            return requiredBhp / motorRating;
        }

        /// <summary>
        /// Evaluate motor loading condition
        /// </summary>
        public static string LoadStatus(double loadFactor)
        {
            // Bands exclude their upper bound, so exactly 0.95 reads "Near full load".
            return loadFactor switch
            {
                < 0.5 => "Significantly oversized - consider smaller motor",
                < 0.7 => "Underloaded - reduced efficiency",
                < 0.8 => "Light load - acceptable",
                < 0.95 => "Optimal loading",
                < 1.0 => "Near full load - acceptable",
                < 1.1 => "Overloaded - monitor closely",
                _ => "Overloaded - beyond typical service factor"
            };
        }

        /// <summary>
        /// Calculate real power (kW) from current, voltage and power factor
        /// </summary>
        public static double PowerKw(double current, double voltage, double powerFactor)
        {
            // No efficiency term appears here, so this is electrical input power, the counterpart
            // of the input current in CurrentDraw.
            return (Sqrt3 * voltage * current * powerFactor) / 1000;
        }

        #endregion

        #region Motor Performance Curves

        /// <summary>
        /// Estimate motor efficiency at partial load
        /// </summary>
        /// <param name="nameplateEfficiency">Nameplate efficiency at full load (0-1)</param>
        /// <param name="loadFraction">Current load fraction (0-1)</param>
        public static double EfficiencyAtLoad(double nameplateEfficiency, double loadFraction)
        {
            if (loadFraction < 0)
                throw new ArgumentException("Load fraction cannot be negative.", nameof(loadFraction));

            // Efficiency is taken as nameplate at or above 75% load and reduced below it
            if (loadFraction >= 0.75)
                return nameplateEfficiency;

            // Example: 0.90 nameplate at 0.5 load gives a penalty of 0.025, so 0.90 × 0.975 =
            // 0.8775. At zero load the penalty peaks at 7.5%. Loads above 1 return nameplate.
            double loadPenalty = (0.75 - loadFraction) * 0.1; // Simplified linear penalty
            return nameplateEfficiency * (1 - loadPenalty);
        }

        /// <summary>
        /// Standard motor voltages used for rounding a calculated voltage
        /// </summary>
        public static readonly int[] StandardVoltages = { 460, 690, 750, 1000, 2400, 3000, 4000, 5000 };

        public static int NearestStandardVoltage(double calculatedVoltage)
        {
            // On an exact tie the lower-listed voltage wins, because OrderBy keeps source order.
            // Example: 720 V returns 690, while 725 V returns 750.
            return StandardVoltages.OrderBy(v => Math.Abs(v - calculatedVoltage)).First();
        }

        #endregion
    }
}
