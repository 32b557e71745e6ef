using MathNet.Numerics.Integration;
using System;
using System.Collections.Generic;

namespace Mimebex.Engineering.AL.ESP
{
    /// <summary>
    /// Helpers for three-phase ESP power cable. Resistances are per 1000 ft of conductor at 77°F,
    /// keyed by AWG size.
    /// </summary>
    public static class Cable
    {
        #region Physical Constants
        private const double Sqrt3 = 1.7320508075688772;
        #endregion

        #region Temperature Coefficients (per °F above 77°F)

        /// <summary>
        /// Applied linearly per °F from 77°F. Temperatures below 77°F give less than the base
        /// resistance.
        /// </summary>
        private const double CopperTempCoefficient = 0.00214;
        private const double AluminumTempCoefficient = 0.0033;

        #endregion

        #region Base Resistance (ohms per 1000 ft at 77°F)

        // AWG size: (copper ohms, aluminum ohms)
        private static readonly Dictionary<int, (double copper, double aluminum)> BaseResistance = new()
        {
            { 1,  (0.154, 0.253) },
            { 2,  (0.194, 0.319) },
            { 4,  (0.308, 0.508) },
            { 6,  (0.491, 0.808) },
            { 8,  (0.778, 1.28) },
            { 10, (1.24,  2.04) }
        };

        #endregion

        #region Cable Resistance

        /// <summary>
        /// Calculate cable resistance at operating temperature
        /// </summary>
        /// <param name="awgSize">AWG cable size (1, 2, 4, 6, 8, or 10)</param>
        /// <param name="temperature">Cable/motor temperature (°F)</param>
        /// <param name="material">"copper" or "aluminum"</param>
        /// <returns>Resistance in ohms per 1000 ft</returns>
        public static double Resistance(int awgSize, double temperature, string material = "copper")
        {
            // Only the six table sizes are accepted. Any other size throws before the lookup.
            if (!BaseResistance.ContainsKey(awgSize))
                throw new ArgumentException($"AWG size {awgSize} not supported. Use 1, 2, 4, 6, 8, or 10.", nameof(awgSize));

            var (copperBase, aluminumBase) = BaseResistance[awgSize];

            // Any material other than "copper", compared case-insensitively, takes the aluminum
            // values.
            bool isCopper = material.ToLowerInvariant() == "copper";
            double baseResistance = isCopper ? copperBase : aluminumBase;
            double tempCoeff = isCopper ? CopperTempCoefficient : AluminumTempCoefficient;

            // Example: AWG 4 copper at 177°F gives 0.308 × (1 + 0.00214 × 100) = 0.374 ohm per
            // 1000 ft.
            return baseResistance * (1 + tempCoeff * (temperature - 77));
        }

        #endregion

        #region Voltage Drop Calculations

        /// <summary>
        /// Calculate three-phase cable voltage drop using known resistance
        /// V_drop = √3 × I × R × L / 1000 (R in Ω/1000ft, L in ft)
        /// </summary>
        public static double VoltageDrop(double current, double cableLength, double resistancePerKft)
        {
            // The /1000 converts the per-1000-ft resistance to the actual length. Example: 50 A,
            // 5000 ft, 0.374 ohm gives 1.732 × 50 × 0.374 × 5 ≈ 162 V.
            return Sqrt3 * current * resistancePerKft * cableLength / 1000;
        }

        /// <summary>
        /// Calculate three-phase cable voltage drop using motor parameters
        /// </summary>
        /// <param name="motorHorsepower">Motor horsepower (HP)</param>
        /// <param name="motorVoltage">Motor rated voltage (V)</param>
        /// <param name="motorEfficiency">Motor efficiency (0-1)</param>
        /// <param name="powerFactor">Motor power factor (0-1)</param>
        /// <param name="awgSize">Cable AWG size</param>
        /// <param name="cableLength">Cable length (ft)</param>
        /// <param name="cableTemperature">Cable temperature (°F)</param>
        /// <param name="material">Conductor material</param>
        public static double VoltageDropFull(
            double motorHorsepower,
            double motorVoltage,
            double motorEfficiency,
            double powerFactor,
            int awgSize,
            double cableLength,
            double cableTemperature,
            string material = "copper")
        {
            // CurrentDraw validates voltage, efficiency and power factor, so out-of-range motor
            // data throws here.
            double current = Motor.CurrentDraw(motorHorsepower, motorVoltage, motorEfficiency, powerFactor);
            double resistance = Resistance(awgSize, cableTemperature, material);
            return VoltageDrop(current, cableLength, resistance);
        }

        /// <summary>
        /// Calculate voltage drop as percentage of motor voltage
        /// </summary>
        public static double VoltageDropPercent(double voltageDrop, double motorVoltage)
        {
            if (motorVoltage <= 0)
                throw new ArgumentException("Motor voltage must be greater than zero.", nameof(motorVoltage));

            // Example: a 162 V drop on a 2400 V motor is 6.75%.
            return (voltageDrop / motorVoltage) * 100;
        }

        /// <summary>
        /// Calculate minimum cable size for allowable voltage drop (in AWG)
        /// Returns the smallest AWG size that keeps voltage drop within limit.
        /// </summary>
        /// <param name="current">Motor current (A)</param>
        /// <param name="cableLength">Cable length (ft)</param>
        /// <param name="maxVoltageDrop">Maximum allowable voltage drop (V)</param>
        /// <param name="temperature">Cable temperature (°F)</param>
        /// <param name="material">Conductor material</param>
        public static int MinimumSize(
            double current,
            double cableLength,
            double maxVoltageDrop,
            double temperature,
            string material = "copper")
        {
            // This inverts VoltageDrop to get the largest resistance per 1000 ft that stays within
            // the limit. With zero current or length the division yields infinity or NaN instead
            // of throwing.
            double maxResistancePerKft = (maxVoltageDrop * 1000) / (Sqrt3 * current * cableLength);

            // Higher AWG numbers are thinner conductors. Trying 10 first means the first match is
            // the smallest conductor that meets the limit.
            int[] awgSizes = { 10, 8, 6, 4, 2, 1 };

            foreach (int awg in awgSizes)
            {
                double resistance = Resistance(awg, temperature, material);
                if (resistance <= maxResistancePerKft)
                    return awg;
            }

            // The result is AWG 1 even if AWG 1 still exceeds the limit, so the returned size does
            // not by itself guarantee the drop.
            return 1; // Largest size if none meet criteria
        }

        #endregion

        #region Cable Loss Calculations

        /// <summary>
        /// Calculate power loss in cable (three-phase)
        /// </summary>
        /// <returns>Power loss (kW)</returns>
        public static double PowerLoss(double current, double cableLength, double resistancePerKft)
        {
            // The formula is three phases × I²R. The first /1000 scales the per-1000-ft resistance
            // to the length and the second converts W to kW. Example: 50 A, 5000 ft, 0.374 ohm
            // gives 3 × 2500 × 0.374 × 5 = 14 025 W ≈ 14.0 kW.
            return 3 * current * current * resistancePerKft * cableLength / 1000 / 1000;
        }

        /// <summary>
        /// Calculate power loss as percentage of motor power
        /// </summary>
        public static double PowerLossPercent(double powerLossKw, double motorHorsepower)
        {
            // The factor is 746 W per hp. Example: 14.0 kW lost against 100 hp (74.6 kW) is 18.8%.
            // Zero horsepower divides by zero.
            double motorKw = motorHorsepower * 746 / 1000;
            return (powerLossKw / motorKw) * 100;
        }

        #endregion

        #region Cable Sizing Guidance

        /// <summary>
        /// Standard cable sizes by voltage drop guidance
        /// </summary>
        public static readonly int[] AvailableSizes = { 1, 2, 4, 6, 8, 10 };

        /// <summary>
        /// Get voltage drop status for given percentage
        /// </summary>
        public static string VoltageDropStatus(double voltageDropPercent)
        {
            // Bands exclude their upper bound, so exactly 5% reads "Acceptable". NaN matches no
            // band and falls to the last arm.
            return voltageDropPercent switch
            {
                < 3 => "Excellent",
                < 5 => "Good",
                < 8 => "Acceptable",
                < 10 => "Marginal - consider larger cable",
                _ => "Excessive - larger cable required"
            };
        }

        /// <summary>
        /// Calculate required surface voltage to deliver motor voltage at end of cable
        /// </summary>
        public static double RequiredSurfaceVoltage(double motorVoltage, double voltageDrop)
        {
            // The drop is added directly. It must be computed at the motor current it will carry.
            return motorVoltage + voltageDrop;
        }

        /// <summary>
        /// Calculate voltage at motor for given surface voltage
        /// </summary>
        public static double VoltageAtMotor(double surfaceVoltage, double voltageDrop)
        {
            return surfaceVoltage - voltageDrop;
        }

        #endregion

        #region Temperature-Related Cable Sizing

        /// <summary>
        /// Estimate cable operating temperature based on conditions
        /// </summary>
        /// <param name="ambientTemperature">Ambient/bottomhole temperature (°F)</param>
        /// <param name="current">Motor current (A)</param>
        /// <param name="awgSize">Cable AWG (for thermal resistance estimate)</param>
        /// <returns>Estimated cable temperature (°F)</returns>
        public static double EstimateCableTemperature(double ambientTemperature, double current, int awgSize)
        {
            // Simplified thermal model
            // Temperature rise is proportional to current and grows for smaller cables
            double thermalCoeff = awgSize switch
            {
                1 => 0.5,
                2 => 0.6,
                4 => 0.8,
                6 => 1.0,
                _ => 1.2
            };

            // Example: AWG 4 at 100 A rises 0.8 × 100 × 0.15 = 12°F. Sizes 8, 10 and any other
            // value use 1.2 and do not throw.
            double tempRise = thermalCoeff * current * 0.15;

            return ambientTemperature + tempRise;
        }

        /// <summary>
        /// Cross-sectional area of AWG cable in circular mils
        /// </summary>
        public static double CrossSectionalArea(int awgSize)
        {
            // Unsupported sizes throw here, unlike EstimateCableTemperature, which accepts any
            // size.
            return awgSize switch
            {
                1 => 83690,
                2 => 66370,
                4 => 41740,
                6 => 26250,
                8 => 16510,
                10 => 10380,
                _ => throw new ArgumentException($"AWG size {awgSize} not supported.", nameof(awgSize))
            };
        }

        #endregion
    }
}
