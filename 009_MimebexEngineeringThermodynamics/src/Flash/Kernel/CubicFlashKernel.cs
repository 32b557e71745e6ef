namespace Mimebex.Engineering.Thermodynamics.Flash.Kernel;

using System;
using System.Collections.Generic;
using Abstractions;
using Eos;
using Eos.Builders;
using Models;
using Properties.Viscosity;
using Mimebex.Numerics;

/// <summary>
/// Cubic equation-of-state flash kernel for system APIs.
/// </summary>
public sealed class CubicFlashKernel : IFlashKernel
{
    private readonly CubicEoS _eos;
    private readonly Component[] _components;
    private readonly IViscosityModel _viscosity;
    private readonly double[] _tc, _pc, _omega, _mw;

    public CubicFlashKernel(CubicEoS eos, Component[] components, IViscosityModel? viscosity = null)
    {
        ArgumentNullException.ThrowIfNull(eos);
        ArgumentNullException.ThrowIfNull(components);

        // The EoS parameters and the component properties are indexed together, so a count
        // mismatch is rejected here instead of surfacing later as misaligned results.
        if (eos.N != components.Length)
        {
            throw new ArgumentException("EoS component count must match components array.");
        }

        _eos = eos;
        _components = components;
        // A null viscosity model falls back to LBC, so _viscosity is never null.
        _viscosity = viscosity ?? new LBCViscosity();

        // Cached once, and the read-only properties return these same arrays on every call.
        int n = components.Length;
        _tc = new double[n];
        _pc = new double[n];
        _omega = new double[n];
        _mw = new double[n];
        for (int i = 0; i < n; i++)
        {
            _tc[i] = components[i].Tc;
            _pc[i] = components[i].Pc;
            _omega[i] = components[i].Omega;
            _mw[i] = components[i].Mw;
        }
    }

    /// <summary>Convenience factory: Peng-Robinson kernel for the named components.</summary>
    public static CubicFlashKernel PengRobinson(params string[] componentNames)
    {
        var components = ComponentDatabase.Get(componentNames);
        var eos = CubicEoSBuilder.PengRobinson(componentNames);
        return new CubicFlashKernel(eos, components);
    }

    public int ComponentCount => _components.Length;
    public IReadOnlyList<double> CriticalTemperatures => _tc;
    public IReadOnlyList<double> CriticalPressures => _pc;
    public IReadOnlyList<double> AcentricFactors => _omega;
    public IReadOnlyList<double> MolecularWeights => _mw;

    /// <summary>The underlying cubic equation of state.</summary>
    public CubicEoS EoS => _eos;

    /// <summary>The viscosity model this kernel will use for transport properties.</summary>
    public IViscosityModel ViscosityModel => _viscosity;

    public PhaseEquilibrium Flash(double T, double P, double[] z)
    {
        ValidateZ(z);
        // The mixture gets its own copy, so later edits to the caller's z cannot change this
        // flash.
        var mixture = Mixture.CreateUnchecked(_components, (double[])z.Clone());
        // TwoPhase means stability testing is off, with 200 iterations at tolerance 1e-8.
        return FlashCalculator.CalculateDefault(_eos, mixture, T, P, FlashOptions.TwoPhase);
    }

    public FlashWithDerivativesResult FlashWithDerivatives(double T, double P, double[] z)
    {
        ValidateZ(z);
        var mixture = Mixture.CreateUnchecked(_components, (double[])z.Clone());
        var calc = new FlashCalculator(_eos, mixture, FlashOptions.TwoPhase);
        // The pressure and composition perturbation steps are fixed here and cannot be set by callers.
        return calc.CalculateWithDerivatives(T, P, pressureRelStep: 1e-6, compositionStep: 1e-6);
    }

    public double PhaseViscosity(double T, double P, double[] composition, double molarDensity, Phase phase)
    {
        ArgumentNullException.ThrowIfNull(composition);
        if (composition.Length != ComponentCount)
        {
            throw new ArgumentException($"composition length must be {ComponentCount}.");
        }

        // Rejected before the viscosity model runs, so zero or negative densities never reach it.
        if (molarDensity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(molarDensity), "Molar density must be positive.");
        }

        // The phase argument is not forwarded, so the result depends only on T, P, composition and
        // density.
        return _viscosity.Calculate(T, P, composition, _components, molarDensity);
    }

    /// <summary>
    /// Viscosity of a solved thermodynamic state, using that phase's own composition
    /// and molar density from the state — the natural form for callers that already
    /// hold a flash result.
    /// </summary>
    /// <exception cref="ConvergenceException">
    /// The state has a non-positive molar volume, which a flash result never
    /// produces but a mis-constructed <see cref="State"/> could.
    /// </exception>
    public double PhaseViscosityFromState(State state)
    {
        ArgumentNullException.ThrowIfNull(state);

        var v = state.MolarVolume; // m³/mol
        if (v <= 0)
        {
            throw new ConvergenceException("State molar volume must be positive.");
        }

        // For example, v = 1e-4 m³/mol gives 10000 mol/m³.
        var molarDensity = 1.0 / v; // mol/m³
        return PhaseViscosity(state.T, state.P, state.Mixture.GetMoleFractions(), molarDensity, state.Phase);
    }

    private void ValidateZ(double[] z)
    {
        ArgumentNullException.ThrowIfNull(z);
        if (z.Length != ComponentCount)
        {
            throw new ArgumentException($"z length must be {ComponentCount}.");
        }
    }
}
