using System;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Engineering.Thermodynamics.Properties.Viscosity;
using Mimebex.Numerics;

namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// Phase viscosity at each pressure along a depletion, by default Lohrenz's (Lohrenz, Bray
/// &amp; Clark).
/// </summary>
/// <remarks>
/// <para>
/// The fluid of one composition is flashed at each pressure. In the two phase region each
/// phase's viscosity is evaluated at its own density; a single phase is reported on the
/// curve of its own kind. Beside each viscosity the result records the vapour mole
/// fraction, so the branch is never ambiguous.
/// </para>
/// <para>
/// The saturation pressure is reported when one is found; otherwise the curves are still
/// produced.
/// </para>
/// </remarks>
public sealed class ViscosityVsPressure
{
    private readonly CubicEoS _eos;
    private readonly Mixture _feed;
    private readonly IViscosityModel _model;

    /// <summary>
    /// The phase viscosity test for a charged composition.
    /// </summary>
    /// <param name="eos">
    /// The cubic equation of state, built on the charged composition's components. It
    /// supplies the phase densities and the saturation pressure.
    /// </param>
    /// <param name="feed">The charged composition.</param>
    /// <param name="model">
    /// The viscosity model; the Lohrenz-Bray-Clark correlation when omitted.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="eos" /> or <paramref name="feed" /> is <see langword="null" />.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="eos" /> does not describe <paramref name="feed" />.
    /// </exception>
    public ViscosityVsPressure(CubicEoS eos, Mixture feed, IViscosityModel? model = null)
    {
        ArgumentNullException.ThrowIfNull(eos);
        ArgumentNullException.ThrowIfNull(feed);

        _eos = eos;
        _feed = feed;
        _model = model ?? new LBCViscosity();

        // Validation runs after the fields are set, but a mismatch still throws before the
        // instance can be used.
        eos.ValidateConsistentWith(feed);
    }

    /// <summary>
    /// The viscosity model used to produce the curves.
    /// </summary>
    public IViscosityModel Model => _model;

    /// <summary>
    /// The liquid and vapour viscosity of the charged composition at each of the specified
    /// pressures, with its saturation pressure at the temperature.
    /// </summary>
    /// <param name="T">The reservoir temperature, kelvin.</param>
    /// <param name="pressures">
    /// Strictly descending pressures.
    /// </param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="T" /> is not a temperature the equation of state can treat.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="pressures" /> is not strictly descending.
    /// </exception>
    /// <exception cref="Mimebex.Numerics.ConvergenceException">
    /// A phase molar volume is not a positive finite value.
    /// </exception>
    public ViscosityVsPressureResult Calculate(double T, double[] pressures)
    {
        EosBounds.Temperature.Validate(T, nameof(T));
        ExperimentSchedule.RequireStrictlyDescending(pressures);

        bool saturationConverged = false;
        double saturationPressure = double.NaN;

        // Bubble is only a default. When no saturation pressure is found it is reported alongside
        // a NaN pressure and false flags.
        var kind = SaturationKind.Bubble;
        var saturationKindConverged = false;

        // Only NoSaturationPressureException is absorbed. Any other failure of the saturation
        // search aborts the whole calculation.
        try
        {
            var saturation = new Saturation(_eos, _feed);
            var result = saturation.FindPressure(T);
            // This flag means only that a pressure was found without an exception. The solver's
            // own convergence goes to saturationKindConverged.
            saturationConverged = true;
            saturationPressure = result.P;
            kind = result.Kind;
            saturationKindConverged = result.Converged;
        }
        catch (NoSaturationPressureException)
        {
            // The anchor is unknown for this fluid at this temperature; the curves stay valid.
        }

        var components = _feed.ComponentsArray;
        int n = pressures.Length;

        var overall = new double[n];
        var vapor = new double[n];
        var vaporFraction = new double[n];
        var twoPhase = new bool[n];

        for (int i = 0; i < n; i++)
        {
            double pressure = pressures[i];
            var flash = FlashCalculator.CalculateDefault(_eos, _feed, T, pressure, FlashOptions.TwoPhase);

            twoPhase[i] = flash.IsTwoPhase;

            if (flash.IsTwoPhase)
            {
                vaporFraction[i] = flash.V;
                // The overall array holds the liquid curve.
                overall[i] = Evaluate(_model, flash.Liquid, components);
                vapor[i] = Evaluate(_model, flash.Vapor, components);
            }
            else
            {
                // A single phase goes on the curve of its own kind; the vapour fraction tells
                // the caller which.
                bool vaporPhase = flash.IsVapor;
                double value = Evaluate(_model, flash.IsLiquid ? flash.Liquid : flash.Vapor, components);

                vaporFraction[i] = vaporPhase ? 1.0 : 0.0;
                // NaN marks the phase that is absent at this pressure, and the vapour fraction of
                // 0 or 1 names the one present.
                overall[i] = vaporPhase ? double.NaN : value;
                vapor[i] = vaporPhase ? value : double.NaN;
            }
        }

        return new(T, pressures, overall, vapor, vaporFraction, twoPhase,
            _model.Name, saturationConverged, saturationPressure, kind, saturationKindConverged);
    }

    private static double Evaluate(IViscosityModel model, State phase, Component[] components)
    {
        // The model takes a molar density, the reciprocal of the phase's own molar volume.
        double volume = phase.MolarVolume;

        // Written as !(volume > 0.0) so that NaN also fails: every comparison with NaN is false.
        if (!(volume > 0.0) || !double.IsFinite(volume))
        {
            throw new ConvergenceException(
                $"Phase molar volume must be a positive finite value to form a density for {model.Name}.");
        }

        // For example, a molar volume of 0.0002 gives a density of 5000 in the reciprocal unit.
        double density = 1.0 / volume;

        // The phase's mole fractions are paired with the feed's component array, so both must
        // follow the same component order.
        return model.Calculate(phase.T, phase.P, phase.Mixture.GetMoleFractions(), components, density);
    }
}
