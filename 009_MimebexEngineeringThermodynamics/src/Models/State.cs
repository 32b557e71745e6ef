using System;
using System.Collections.Immutable;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Eos;

namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// An immutable thermodynamic state: a <see cref="Mixture"/> at a temperature and pressure, on a
/// specific phase of an <see cref="Eos.IPhaseModel"/>.
/// </summary>
/// <remarks>
/// <para>
/// Every **intensive** property — the compressibility factor, the molar volume, the fugacity
/// coefficients, the departures, the enthalpy and the entropy (molar), and the caloric group —
/// depends only on <c>(T, P, composition, phase)</c>, which are fixed at construction. So each is
/// computed lazily, at most once, and cached: the first access performs the computation, every
/// later access returns the stored value.
/// </para>
/// </remarks>
public sealed partial class State : IEquatable<State>
{
    private readonly IPhaseModel _model;
    private readonly Mixture _mixture;
    private readonly Phase _phase;

    // Lazily-computed intensive quantities. Every one of them depends only on (T, P, composition,
    // phase), so it is computed at most once: the first public access performs the computation and
    // stores it here; every later access returns the stored value.
    private double? _z;
    private double? _molarVolume;
    private double? _density;
    /// <summary>
    /// ImmutableArray&lt;double&gt; is a struct, so the ??= pattern used for the scalars does not
    /// fit. _hasFugacityCoefficients records whether the array has been filled.
    /// </summary>
    private ImmutableArray<double> _fugacityCoefficients;
    private bool _hasFugacityCoefficients;
    private ImmutableArray<double> _fugacities;
    private bool _hasFugacities;
    private double? _enthalpyDeparture;
    private double? _entropyDeparture;
    private double? _enthalpy;
    private double? _entropy;
    private double? _internalEnergy;
    /// <summary>
    /// The whole bundle is cached, so one EvaluateDerived call serves all seven caloric accessors,
    /// and Gamma through Cp and Cv.
    /// </summary>
    private DerivedPhaseProperties? _derived;

    /// <summary>The temperature, in K.</summary>
    public double T { get; }

    /// <summary>The absolute pressure, in Pa.</summary>
    public double P { get; }

    /// <summary>The mixture this state describes.</summary>
    public Mixture Mixture => _mixture;

    /// <summary>The phase of <see cref="Mixture"/> this state is on.</summary>
    public Phase Phase => _phase;

    /// <summary>The phase model as a cubic equation of state.</summary>
    /// <remarks>Throws <see cref="InvalidOperationException"/> when the phase model is not a cubic
    /// equation of state.</remarks>
    internal CubicEoS EoS => _model as CubicEoS
        ?? throw new InvalidOperationException("This state is not on a cubic equation of state.");

    /// <summary>The phase model that computes this state's properties.</summary>
    internal IPhaseModel Model => _model;

    /// <summary>Creates the state at <paramref name="T"/> / <paramref name="P"/> on
    /// <paramref name="phase"/> of <paramref name="eos"/> for <paramref name="mixture"/>.</summary>
    public State(CubicEoS eos, Mixture mixture, double T, double P, Phase phase)
        : this((IPhaseModel)eos, mixture, T, P, phase)
    {
    }

    /// <summary>Creates the state for any phase model.</summary>
    internal State(IPhaseModel model, Mixture mixture, double T, double P, Phase phase)
    {
        _model = model;
        _mixture = mixture;
        this.T = T;
        this.P = P;
        _phase = phase;
    }

    // --- Intensive properties --------------------------------------------------

    /// <summary>The compressibility factor Z = PV/RT on this state's phase — dimensionless.</summary>
    /// <remarks>
    /// Computed on first access and cached for this state's lifetime — it depends only on the state's
    /// <c>T</c>, <c>P</c>, composition and phase, all of which are fixed at construction.
    /// </remarks>
    public double Z => _z ??= ComputeZ();

    private double ComputeZ()
    {
        return _model.Z(T, P, _mixture, _phase);
    }

    /// <summary>The molar volume on this state's phase, in m³/mol.</summary>
    /// <remarks>Cached for this state's lifetime — it depends only on the state's <c>T</c>, <c>P</c>,
    /// composition and phase.</remarks>
    public double MolarVolume => _molarVolume ??= _model.MolarVolume(T, P, _mixture, _phase);

    /// <summary>The mass density on this state's phase, in kg/m³ (<see cref="Mixture.MolecularWeight"/>
    /// / <see cref="MolarVolume"/>). Cached for this state's lifetime.</summary>
    public double Density => _density ??= _mixture.MolecularWeight / MolarVolume;

    /// <summary>The fugacity coefficient of each component on this state's phase.</summary>
    /// <remarks>Cached for this state's lifetime; the returned array is the cached instance.</remarks>
    public ImmutableArray<double> FugacityCoefficients
    {
        get
        {
            if (!_hasFugacityCoefficients)
            {
                // ToImmutableArray copies the array the model returns, so the cached values do not
                // change if that array is later reused or edited.
                _fugacityCoefficients = _model.FugacityCoefficient(T, P, _mixture, _phase).ToImmutableArray();
                // The flag is set only after the copy succeeds. If the model throws, the next
                // access tries again rather than returning an empty default.
                _hasFugacityCoefficients = true;
            }

            return _fugacityCoefficients;
        }
    }

    /// <summary>The fugacity of each component on this state's phase, in Pa (φᵢ·yᵢ·P) — the mole-fraction
    /// weighted coefficient × pressure.</summary>
    /// <remarks>Cached for this state's lifetime — it depends only on <see cref="FugacityCoefficients"/>,
    /// <c>P</c> and the composition. Derived from <see cref="FugacityCoefficients"/>, so for an ideal
    /// gas (φᵢ = 1) it is yᵢ·P.</remarks>
    public ImmutableArray<double> Fugacities
    {
        get
        {
            if (!_hasFugacities)
            {
                // Reading through the property fills the coefficient cache as well, so a later
                // FugacityCoefficients access costs nothing.
                var phi = FugacityCoefficients;
                var y = _mixture.MoleFractionsArray;
                // The array is sized by the component count; phi and y are indexed up to N − 1.
                var fugacities = new double[_mixture.N];
                for (int i = 0; i < _mixture.N; i++)
                    fugacities[i] = phi[i] * y[i] * P;
                _fugacities = ImmutableArray.Create(fugacities);
                _hasFugacities = true;
            }

            return _fugacities;
        }
    }

    /// <summary>The molar enthalpy departure h − h⁰, in J/mol.</summary>
    /// <remarks>Cached for this state's lifetime — it depends only on the state's <c>T</c>, <c>P</c>,
    /// composition and phase.</remarks>
    public double EnthalpyDeparture => _enthalpyDeparture ??= _model.EnthalpyDeparture(T, P, _mixture, _phase);

    /// <summary>The molar entropy departure s − s⁰, in J/(mol·K).</summary>
    /// <remarks>Cached for this state's lifetime — it depends only on the state's <c>T</c>, <c>P</c>,
    /// composition and phase.</remarks>
    public double EntropyDeparture => _entropyDeparture ??= _model.EntropyDeparture(T, P, _mixture, _phase);

    /// <summary>The molar enthalpy, in J/mol: the ideal-gas enthalpy plus the departure.</summary>
    /// <remarks>Cached for this state's lifetime.</remarks>
    public double Enthalpy => _enthalpy ??= _model.EnthalpyIdealGas(T, _mixture) + EnthalpyDeparture;

    /// <summary>The molar entropy, in J/(mol·K): the ideal-gas entropy plus
    /// <see cref="EntropyDeparture"/>.</summary>
    /// <remarks>Cached for this state's lifetime.</remarks>
    public double Entropy => _entropy ??= _model.EntropyIdealGas(T, P, _mixture) + EntropyDeparture;

    /// <summary>The molar internal energy, in J/mol: <see cref="Enthalpy"/> less P·V.</summary>
    /// <remarks>Cached for this state's lifetime.</remarks>
    public double InternalEnergy => _internalEnergy ??= Enthalpy - P * MolarVolume;

    // The caloric group — the heat capacities, the Joule–Thomson coefficient, the speed of sound,
    // the isothermal compressibility and the thermal expansivity. They depend only on the state's
    // (T, P, composition, phase), so the model evaluates them once and the bundle is cached.

    private DerivedPhaseProperties Derived => _derived ??= _model.EvaluateDerived(T, P, _mixture, _phase);

    /// <summary>The heat-capacity departure for this state's phase, in J/(mol·K).</summary>
    /// <remarks>Cached for this state's lifetime — it depends only on the state's <c>T</c>, <c>P</c>,
    /// composition and phase.</remarks>
    public double CpDeparture => Derived.CpDeparture;

    /// <summary>The isobaric molar heat capacity Cp on this state's phase, in J/(mol·K).</summary>
    /// <remarks>Validated against its bounds on every access.</remarks>
    public double Cp
    {
        get
        {
            double value = Derived.Cp;
            // Derived is computed once, but this bounds check repeats on every read. An
            // out-of-range Cp therefore throws on every access, not only the first.
            EosBounds.Cp.Validate(value);
            return value;
        }
    }

    /// <summary>The isochoric molar heat capacity Cv on this state's phase, in J/(mol·K).</summary>
    /// <remarks>Validated against its bounds on every access.</remarks>
    public double Cv
    {
        get
        {
            // This uses the same per-read check as Cp. Gamma inherits both checks, so it throws
            // when either heat capacity is out of bounds.
            double value = Derived.Cv;
            EosBounds.Cv.Validate(value);
            return value;
        }
    }

    /// <summary>The heat-capacity ratio γ = Cp/Cv on this state's phase (dimensionless).</summary>
    public double Gamma => Cp / Cv;

    /// <summary>The Joule–Thomson coefficient μ_JT = (T(∂V/∂T)ₚ − V)/Cp on this state's phase, in
    /// K/Pa.</summary>
    /// <remarks>Cached for this state's lifetime — it depends only on the state's <c>T</c>, <c>P</c>,
    /// composition and phase.</remarks>
    public double JouleThomson
    {
        get
        {
            // Derived is read twice here. Only the first read can evaluate the model; the second
            // returns the cached bundle. The value is validated before it is returned.
            EosBounds.JouleThomson.Validate(Derived.JouleThomson);
            return Derived.JouleThomson;
        }
    }

    /// <summary>The speed of sound on this state's phase, in m/s.</summary>
    /// <remarks>Cached for this state's lifetime — it depends only on the state's <c>T</c>, <c>P</c>,
    /// composition and phase.</remarks>
    public double SpeedOfSound
    {
        get
        {
            EosBounds.SpeedOfSound.Validate(Derived.SpeedOfSound);
            return Derived.SpeedOfSound;
        }
    }

    /// <summary>The isothermal compressibility κ_T = −(1/V)(∂V/∂p)ₜ on this state's phase, in 1/Pa.</summary>
    /// <remarks>Cached for this state's lifetime — it depends only on the state's <c>T</c>, <c>P</c>,
    /// composition and phase.</remarks>
    public double IsothermalCompressibility
    {
        get
        {
            EosBounds.IsothermalCompressibility.Validate(Derived.IsothermalCompressibility);
            return Derived.IsothermalCompressibility;
        }
    }

    /// <summary>The thermal expansivity on this state's phase, in 1/K.</summary>
    /// <remarks>Cached for this state's lifetime — it depends only on the state's <c>T</c>, <c>P</c>,
    /// composition and phase.</remarks>
    public double ThermalExpansivity
    {
        get
        {
            EosBounds.ThermalExpansivity.Validate(Derived.ThermalExpansivity);
            return Derived.ThermalExpansivity;
        }
    }

    // --- IEquatable<State> -----------------------------------------------------
    //
    // A State is identified by its (T, P, phase, model, mixture). The model is hashed by reference;
    // the mixture by its component count, components and mole fractions. The lazily cached values
    // do not participate.

    public override bool Equals(object? obj) => Equals(obj as State);

    public bool Equals(State? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // The model compares by reference, the mixture by its components and mole fractions in
        // order, matching what GetHashCode hashes.
        return T.Equals(other.T) && P.Equals(other.P) && _phase == other._phase &&
               ReferenceEquals(_model, other._model) && _mixture.N == other._mixture.N &&
               _mixture.Components.SequenceEqual(other._mixture.Components) &&
               _mixture.MoleFractions.SequenceEqual(other._mixture.MoleFractions);
    }

    public override int GetHashCode()
    {
        var hash = new HashCode();
        // The fields hashed here must stay a subset of what Equals compares, or equal states could
        // hash differently.
        hash.Add(T);
        hash.Add(P);
        hash.Add(_phase);
        // RuntimeHelpers.GetHashCode is the identity hash and bypasses any GetHashCode override on
        // the model. Two distinct model instances with identical settings therefore hash apart.
        hash.Add(System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(_model));
        hash.Add(_mixture.N);
        // Components and mole fractions are hashed in order, so the same fluid listed in another
        // order gives a different hash.
        foreach (var component in _mixture.Components)
            hash.Add(component);
        foreach (var mole in _mixture.MoleFractions)
            hash.Add(mole);
        return hash.ToHashCode();
    }

    /// <summary>
    /// A null left side equals only a null right side. Otherwise Equals(State) receives right,
    /// whether or not it is null.
    /// </summary>
    public static bool operator ==(State? left, State? right) =>
        left is null ? right is null : left.Equals(right);

    public static bool operator !=(State? left, State? right) => !(left == right);
}
