using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Experiments;

namespace Mimebex.Engineering.Thermodynamics.LabMatch
{
    /// <summary>
    /// Lines one experiment's calculated results up against its measured observations.
    ///
    /// Calculated output arrays are position-indexed against their own pressure list, so
    /// measurements are paired by pressure rather than by position: a different pressure
    /// station, or a measurement absent from one run, would otherwise shift every residual
    /// after it with no error at all.
    /// </summary>
    public static class LabComparison
    {
        /// <summary>
        /// The relative tolerance, scaled by the larger magnitude, inside which a measured
        /// pressure is taken to be the calculated step's pressure.
        /// </summary>
        /// <remarks>
        /// Relative rather than absolute so the contract holds for kPa stations and psi stations
        /// alike.
        /// </remarks>
        public const double PressureMatchTolerance = 1e-06;

        /// <summary>CCE residuals for each measured property.</summary>
        public static ComparisonResult Compare(
            CceResult calculated,
            IReadOnlyList<CceObservation> measured)
        {
            // Only the measured table is null-checked here.
            ArgumentNullException.ThrowIfNull(measured);

            // The builder keeps this pressure array and looks up positions in it, so each property
            // array below is read at the index of its matching pressure station.
            var matcher = new ResidualBuilder("CCE", calculated.Pressures);

            // Each property of a row is matched on its own. A property that was not measured adds
            // nothing: no residual and no unmatched record.
            foreach (CceObservation observation in measured)
            {
                // If a row's pressure has no calculated station, every measured property on that
                // row gets its own unmatched record.
                matcher.Add(observation.Pressure, observation.Weight,
                    "RelativeVolume", observation.RelativeVolume, calculated.RelativeVolumes);
                matcher.Add(observation.Pressure, observation.Weight,
                    "LiquidVolumeFraction", observation.LiquidVolumeFraction, calculated.LiquidVolumeFraction);
            }

            return matcher.Build();
        }

        /// <summary>DLE residuals for each measured property.</summary>
        public static ComparisonResult Compare(
            DleResult calculated,
            IReadOnlyList<DleObservation> measured)
        {
            ArgumentNullException.ThrowIfNull(measured);

            var matcher = new ResidualBuilder("DLE", calculated.Pressures);

            foreach (DleObservation observation in measured)
            {
                // A row with all four values measured at an unmatched pressure yields four
                // unmatched records.
                matcher.Add(observation.Pressure, observation.Weight,
                    "Bo", observation.Bo, calculated.Bo);
                matcher.Add(observation.Pressure, observation.Weight,
                    "Rs", observation.Rs, calculated.Rs);
                matcher.Add(observation.Pressure, observation.Weight,
                    "OilDensity", observation.OilDensity, calculated.OilDensity);
                matcher.Add(observation.Pressure, observation.Weight,
                    "GasZFactor", observation.GasZFactor, calculated.GasZFactor);
            }

            return matcher.Build();
        }

        /// <summary>CVD residuals for each measured property.</summary>
        public static ComparisonResult Compare(
            CvdResult calculated,
            IReadOnlyList<CvdObservation> measured)
        {
            ArgumentNullException.ThrowIfNull(measured);

            var matcher = new ResidualBuilder("CVD", calculated.Pressures);

            foreach (CvdObservation observation in measured)
            {
                matcher.Add(observation.Pressure, observation.Weight,
                    "LiquidDropout", observation.LiquidDropout, calculated.LiquidDropout);
                matcher.Add(observation.Pressure, observation.Weight,
                    "TwoPhaseZ", observation.TwoPhaseZ, calculated.TwoPhaseZ);
                matcher.Add(observation.Pressure, observation.Weight,
                    "CumulativeGasProduced", observation.CumulativeGasProduced, calculated.CumulativeGasProduced);
            }

            return matcher.Build();
        }

        /// <summary>
        /// Separator residuals. <see cref="SeparatorTestResult"/> is a single row with no pressure
        /// axis, so every property pairs itself with the one calculated value.
        /// </summary>
        public static ComparisonResult Compare(
            SeparatorTestResult calculated,
            SeparatorObservation measured)
        {
            ArgumentNullException.ThrowIfNull(measured);

            // Bo is only computed once a reservoir temperature is supplied. Without one the
            // calculated value is not finite, so a measured Bo cannot become a residual; that is
            // reported rather than silently skipped.
            if (measured.Bo.HasValue && !double.IsFinite(calculated.Bo))
            {
                throw new ArgumentException(
                    "A measured separator Bo needs a calculated one: run the separator test with " +
                    "the reservoir temperature (Ahmed Eq. 3-12).", nameof(calculated));
            }

            // Scalar residuals carry a NaN pressure, because a separator result has no pressure
            // axis.
            var residuals = new List<Residual>();
            AddScalar(residuals, "Separator", "TotalGOR", measured.TotalGor, calculated.TotalGOR, measured.Weight);
            AddScalar(residuals, "Separator", "Bo", measured.Bo, calculated.Bo, measured.Weight);
            AddScalar(residuals, "Separator", "StockTankOilMw", measured.StockTankOilMw, calculated.StockTankOilMw, measured.Weight);

            // The unmatched list is always empty here: every measured value has its one calculated
            // counterpart.
            return new ComparisonResult(residuals, Array.Empty<UnmatchedObservation>());
        }

        /// <summary>
        /// Viscosity residuals against a caller-supplied model, called with the observation's
        /// pressure, temperature and phase.
        /// </summary>
        public static ComparisonResult Compare(
            IReadOnlyList<ViscosityObservation> measured,
            Func<double, double, Phase, double> calculate)
        {
            ArgumentNullException.ThrowIfNull(measured);
            ArgumentNullException.ThrowIfNull(calculate);

            var residuals = new List<Residual>();

            foreach (ViscosityObservation observation in measured)
            {
                // A row with no measured viscosity is skipped before the model is called.
                if (observation.Viscosity is not double measuredValue)
                    continue;

                // One key per phase: a mixed list is the normal case, and both phases of one
                // pressure must stay distinguishable when read flat.
                string property = observation.Phase == Phase.Liquid ? "LiquidViscosity" : "VaporViscosity";

                // The model is called once per measured row, so a repeated pressure and phase
                // calls it again.
                residuals.Add(new Residual(
                    "Viscosity",
                    property,
                    observation.Pressure,
                    measuredValue,
                    calculate(observation.Pressure, observation.Temperature, observation.Phase),
                    observation.Weight));
            }

            // Nothing can be unmatched, because the model is evaluated at each observation's own
            // pressure.
            return new ComparisonResult(residuals, Array.Empty<UnmatchedObservation>());
        }

        /// <summary>
        /// Sums experiments into one objective, each weighted <em>once</em>.
        ///
        /// The caller states relative importance between experiments as a weight — e.g.
        /// <c>WeightedObjective(new Dictionary&lt;ComparisonResult, double&gt; { { cce, 0.5 }, { dle, 1 } })</c>.
        /// </summary>
        public static double WeightedObjective(IReadOnlyDictionary<ComparisonResult, double> weighted)
        {
            ArgumentNullException.ThrowIfNull(weighted);

            // An empty dictionary gives an objective of 0.
            double total = 0;

            foreach ((ComparisonResult comparison, double weight) in weighted)
            {
                // A zero weight is allowed and drops that experiment from the total.
                if (!double.IsFinite(weight) || weight < 0)
                    throw new ArgumentOutOfRangeException(nameof(weighted), weight,
                        "Experiment weight must be finite and non-negative.");

                // For example, CCE at weight 0.5 with objective 4 and DLE at weight 1 with
                // objective 3 give 0.5*4 + 1*3 = 5.
                total += weight * comparison.WeightedObjective;
            }

            return total;
        }

        private static void AddScalar(
            List<Residual> into,
            string experiment,
            string property,
            double? measured,
            double calculated,
            double weight)
        {
            if (measured is not double value)
                return;

            into.Add(new Residual(experiment, property, Double.NaN, value, calculated, weight));
        }

        /// <summary>
        /// Pairs measured pressures with calculated ones by tolerance-matched equality, recording
        /// each measurement with no calculated step at its pressure rather than vanishing.
        /// </summary>
        private sealed class ResidualBuilder
        {
            private readonly string _experiment;
            private readonly double[] _pressures;
            private readonly List<Residual> _residuals = new();
            private readonly List<UnmatchedObservation> _unmatched = new();

            public ResidualBuilder(string experiment, double[] pressures)
            {
                _experiment = experiment;
                _pressures = pressures;
            }

            public void Add(double pressure, double weight, string property, double? measured, double[] calculated)
            {
                // An unmeasured property returns before the pressure lookup, so it leaves no
                // unmatched record.
                if (measured is not double value)
                    return;

                // The same index is used for the pressure list and for the property array.
                int index = IndexOf(pressure);

                if (index < 0)
                {
                    // The measured value is kept so the row can be reported as unmatched.
                    _unmatched.Add(new UnmatchedObservation(
                        _experiment, property, pressure, value, "No calculated step at this pressure."));
                    return;
                }

                // Ragged outputs are recorded, not fabricated.
                if (index >= calculated.Length)
                {
                    _unmatched.Add(new UnmatchedObservation(
                        _experiment, property, pressure, value,
                        $"The calculated result reports no '{property}' at this step."));
                    return;
                }

                _residuals.Add(new Residual(_experiment, property, pressure, value, calculated[index], weight));
            }

            public ComparisonResult Build() => new(_residuals, _unmatched);

            private int IndexOf(double pressure)
            {
                // A linear scan where the first station within tolerance wins, so a duplicated
                // calculated pressure always resolves to its earlier step.
                for (int i = 0; i < _pressures.Length; i++)
                {
                    // For example, 5000 against 5000.004 gives a scale of 5000.004 and a tolerance
                    // of about 0.005, so they match. 5000 against 5000.01 does not match.
                    double scale = Math.Max(Math.Abs(_pressures[i]), Math.Abs(pressure));

                    // scale is zero only for 0 against 0: a zero pressure (a vacuum stage, or a
                    // station at 0) must not be taken as a match at every step.
                    if (scale == 0 || Math.Abs(_pressures[i] - pressure) <= PressureMatchTolerance * scale)
                        return i;
                }

                return -1;
            }
        }
    }
}
