using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// The differential liberation (DLE) experiment: an oil is depleted one pressure step at a
/// time, with the liberated gas removed at each step and the liquid that remains carried
/// forward. Its oil volume is normalised to the residual oil left at the lowest pressure, and
/// the liberated gas to the moles of that residual oil.
/// </summary>
/// <remarks>
/// A first step at which the feed is all vapor has no oil to deplete, and the run is refused.
/// </remarks>
public class DLE
{
    private readonly CubicEoS _eos;
    private readonly Mixture _feed;

    public DLE(CubicEoS eos, Mixture feed)
    {
        _eos = eos;
        _feed = feed;
    }

    /// <summary>
    /// Runs the experiment at one temperature over the supplied pressure schedule.
    /// </summary>
    /// <param name="T">Temperature. Must be inside the EoS bounds.</param>
    /// <param name="pressures">The schedule, strictly descending.</param>
    /// <param name="viscosity">Optional model for the oil and gas viscosities at each step.</param>
    public DleResult Calculate(double T, double[] pressures, IViscosityModel? viscosity = null)
    {
        EosBounds.Temperature.Validate(T, nameof(T));
        ExperimentSchedule.RequireStrictlyDescending(pressures);

        var saturation = new Saturation(_eos, _feed);
        // The bubble point is only reported. A failed solve does not stop the run and shows up as
        // SaturationConverged in the result.
        var bubble = saturation.BubbleP(T);
        double Pb = bubble.P;

        int count = pressures.Length;
        var Bo = new double[count];
        var Rs = new double[count];
        var oilDensity = new double[count];
        var gasZFactor = new double[count];
        // Allocated only when a viscosity model is given.
        var oilViscosity = viscosity == null ? null : new double[count];
        var gasViscosity = viscosity == null ? null : new double[count];

        var components = _feed.ComponentsArray;
        var composition = _feed.GetMoleFractions();

        // Moles of oil left in the cell at the current step; the run starts with one mole of feed.
        double nRemain = 1.0;
        double cumulativeGas = 0.0;
        // Each entry is the oil volume at its step, nRemain times the liquid molar volume, not a
        // per-mole value.
        var residualMolarVolume = new double[count];

        double standardResidual;

        for (int step = 0; step < count; step++)
        {
            double P = pressures[step];

            var mixture = Mixture.CreateUnchecked(components, composition);
            var eqAt = FlashCalculator.CalculateDefault(_eos, mixture, T, P, FlashOptions.TwoPhase);

            // A flash with no vapor fraction is handled as single phase as well.
            if (!eqAt.IsTwoPhase || eqAt.V <= 0.0)
            {
                // A vapor at the first step leaves no oil to deplete.
                if (step == 0 && !eqAt.IsTwoPhase && eqAt.IsVapor)
                    throw new DifferentialLiberationHasNoLiquidException(T, P);

                // Single phase: no gas is liberated and the oil carries on unchanged.
                gasZFactor[step] = 0.0;
                oilDensity[step] = eqAt.Liquid.Density;
                residualMolarVolume[step] = nRemain * eqAt.Liquid.MolarVolume;
                // Rs holds the running total, so it stays flat through single-phase steps.
                Rs[step] = cumulativeGas;
            }
            else
            {
                double nGas = nRemain * eqAt.V;
                double nLiq = nRemain * (1.0 - eqAt.V);

                gasZFactor[step] = eqAt.Vapor.Z;
                oilDensity[step] = eqAt.Liquid.Density;
                residualMolarVolume[step] = nLiq * eqAt.Liquid.MolarVolume;

                // The gas is removed; only the liquid goes on to the next step.
                cumulativeGas += nGas;
                Rs[step] = cumulativeGas;
                composition = eqAt.Liquid.Mixture.GetMoleFractions();
                nRemain = nLiq;
            }

            if (viscosity != null)
            {
                // The gas viscosity is undefined where no gas is liberated.
                oilViscosity![step] = EvaluatePhase(viscosity, eqAt.Liquid, components);
                gasViscosity![step] = eqAt.IsTwoPhase && eqAt.V > 0.0
                    ? EvaluatePhase(viscosity, eqAt.Vapor, components)
                    : double.NaN;
            }
        }

        // Bo divides each step's oil volume by the last step's, so the last Bo is one. Volumes
        // 1.3e-4, 1.1e-4 and 1.0e-4 give 1.3, 1.1 and 1.0. A last volume of zero sets every Bo to
        // one.
        var standardResidual0 = residualMolarVolume[^1];
        for (int i = 0; i < count; i++)
            Bo[i] = standardResidual0 > 0.0 ? residualMolarVolume[i] / standardResidual0 : 1.0;

        // Rs becomes moles per mole of residual oil: 0.4 mol liberated with 0.6 mol left gives
        // 0.667. With no oil left every Rs is zero.
        standardResidual = nRemain;
        for (int i = 0; i < count; i++)
            Rs[i] = standardResidual > 0.0 ? Rs[i] / standardResidual : 0.0;

        // The residual oil at the lowest pressure, and its molar volume at standard conditions
        // (60 °F and one atmosphere).
        var residual = Mixture.CreateUnchecked(components, composition);
        // 288.7056 K is 60 °F and 101325 Pa is one atmosphere. The smallest root is taken as the
        // liquid volume of the residual oil.
        var residualStandardMolarVolume = _eos.MolarVolume(288.7056, 101325.0, residual)[0];

        // The last argument is the last-step oil volume over the moles left, which is the
        // residual's molar volume at the last step.
        return new DleResult(
            T, pressures, Bo, Rs, oilDensity, gasZFactor, Pb, bubble.Converged,
            oilViscosity, gasViscosity, residualStandardMolarVolume,
            standardResidual > 0.0 ? standardResidual0 / standardResidual : double.NaN);
    }

    /// <summary>
    /// The viscosity of one phase, evaluated at its molar density.
    /// </summary>
    private static double EvaluatePhase(IViscosityModel model, State phase, Component[] components)
    {
        double molarVolume = phase.MolarVolume;
        // The negated comparison also rejects NaN, which fails every ordering test.
        if (!(molarVolume > 0.0) || !double.IsFinite(molarVolume))
            throw new ConvergenceException(
                "Phase molar volume must be a positive finite value to form a density for " + model.Name + ".");

        double molarDensity = 1.0 / molarVolume;
        return model.Calculate(phase.T, phase.P, phase.Mixture.GetMoleFractions(), components, molarDensity);
    }
}

/// <summary>
/// The result of a differential liberation run. <see cref="Bo"/> is the oil volume at each step
/// relative to the residual oil at the last step, and <see cref="Rs"/> is the gas liberated up to
/// each step, in moles per mole of residual oil.
/// </summary>
public readonly record struct DleResult(
    double T,
    double[] Pressures,
    double[] Bo,
    double[] Rs,
    double[] OilDensity,
    double[] GasZFactor,
    double SaturationPressure,
    bool SaturationConverged = true,
    // Null unless a viscosity model was given.
    double[]? OilViscosity = null,
    double[]? GasViscosity = null,
    // The residual oil's molar volume at standard conditions, and at the last step.
    double ResidualOilStandardMolarVolume = double.NaN,
    double ResidualOilMolarVolume = double.NaN)
{
    /// <summary>
    /// The residual oil's molar volume at the last step over its molar volume at standard conditions.
    /// </summary>
    public double ResidualOilShrinkage => ResidualOilMolarVolume / ResidualOilStandardMolarVolume;

    /// <summary>
    /// Oil formation volume factor relative to the residual oil at standard conditions.
    /// </summary>
    public double[] BoStandard
    {
        get
        {
            // A NaN shrinkage, left from either default molar volume, makes every entry NaN.
            double shrinkage = ResidualOilShrinkage;
            return Bo.Select(b => b * shrinkage).ToArray();
        }
    }

    /// <summary>
    /// Gas still in solution at each step, per mole of residual oil: the total liberated less what
    /// had been liberated by that step, i.e. <c>Rs_final - Rs_i</c>. It ends at zero.
    /// </summary>
    public double[] Rsd
    {
        get
        {
            if (Rs.Length == 0)
                return [];
            // Rs[^1] is the total liberated, so the first entry holds the most gas in solution and
            // the last holds zero.
            var residualAt0 = Rs[^1];
            var result = new double[Rs.Length];
            for (int step = 0; step < Rs.Length; step++)
                result[step] = residualAt0 - Rs[step];
            return result;
        }
    }

    /// <summary>
    /// Whether the bubble-point solve converged to a finite pressure.
    /// </summary>
    public bool IsAnchorTrustworthy =>
        SaturationConverged && double.IsFinite(SaturationPressure);
}

/// <summary>
/// Raised when a differential liberation schedule finds the feed all vapor at its first step,
/// so there is no residual oil to normalise Bo and Rs against.
/// </summary>
public sealed class DifferentialLiberationHasNoLiquidException(double t, double p) : InvalidOperationException(
    $"Differential liberation has no liquid at {p} Pa, {t} K. " +
    "DLE is defined on a saturated oil: gas is removed and the remaining liquid is taken to the next step. " +
    "A single-phase vapour feed has no residual oil to normalise Bo and Rs against.")
{
    public double T { get; } = t;

    public double P { get; } = p;
}
