using Mimebex.Engineering.Thermodynamics.Models;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos.Alpha;
using Mimebex.Engineering.Thermodynamics.Mixing;

namespace Mimebex.Engineering.Thermodynamics.Eos.Builders;

/// <summary>
/// Fluent builder for constructing CubicEoS instances.
/// Allows flexible composition of cubic EoS models with pluggable components.
/// Implements Builder Pattern for complex object construction.
/// </summary>
public class CubicEoSBuilder
{
    /// <summary>
    /// Nullable so that Build can tell an equation that was never set from one that was; Build
    /// reads it back with .Value.
    /// </summary>
    private CubicEquation? _equation;
    private IAlphaFunction? _alphaFunction;
    private IMixingRule? _mixingRule;
    private IVolumeTranslation? _volumeTranslation;
    private Component[]? _components;
    /// <summary>
    /// kij and the volume translation may stay null; Build passes null on for either one.
    /// </summary>
    private double[,]? _kij;
    
    /// <summary>
    /// Sets the cubic equation type (epsilon/sigma parameters).
    /// </summary>
    public CubicEoSBuilder WithEquation(CubicEquation equation)
    {
        // Unlike the other setters, this one has no null check; an unset equation is caught in
        // Build instead.
        _equation = equation;
        return this;
    }
    
    /// <summary>
    /// Sets the alpha function (temperature dependence).
    /// </summary>
    public CubicEoSBuilder WithAlpha(IAlphaFunction alphaFunction)
    {
        _alphaFunction = alphaFunction ?? throw new ArgumentNullException(nameof(alphaFunction));
        return this;
    }
    
    /// <summary>
    /// Sets the mixing rule (composition dependence).
    /// </summary>
    public CubicEoSBuilder WithMixing(IMixingRule mixingRule)
    {
        _mixingRule = mixingRule ?? throw new ArgumentNullException(nameof(mixingRule));
        return this;
    }

    /// <summary>
    /// Sets the volume translation. Optional: you can omit this call to get an untranslated EoS.
    /// </summary>
    public CubicEoSBuilder WithVolumeTranslation(IVolumeTranslation volumeTranslation)
    {
        _volumeTranslation = volumeTranslation ?? throw new ArgumentNullException(nameof(volumeTranslation));
        return this;
    }

    /// <summary>
    /// Sets the components.
    /// </summary>
    public CubicEoSBuilder WithComponents(Component[] components)
    {
        _components = components ?? throw new ArgumentNullException(nameof(components));
        return this;
    }
    
    /// <summary>
    /// Sets the binary interaction parameters.
    /// </summary>
    public CubicEoSBuilder WithKij(double[,] kij)
    {
        _kij = kij ?? throw new ArgumentNullException(nameof(kij));
        return this;
    }
    
    /// <summary>
    /// Builds the configured CubicEoS instance.
    /// </summary>
    public CubicEoS Build()
    {
        // The required parts are checked in this order, so a builder that is missing several of
        // them reports the equation first.
        if (_equation == null)
            throw new InvalidOperationException("Equation must be set. Call WithEquation() before Build().");
        
        if (_alphaFunction == null)
            throw new InvalidOperationException("Alpha function must be set. Call WithAlpha() before Build().");
        
        if (_mixingRule == null)
            throw new InvalidOperationException("Mixing rule must be set. Call WithMixing() before Build().");
        
        if (_components == null)
            throw new InvalidOperationException("Components must be set. Call WithComponents() before Build().");
        
        // Every Build call constructs a new CubicEoS, but all of them receive the same alpha,
        // mixing-rule and translation objects and the same components and kij arrays that the
        // builder holds.
        return new CubicEoS(
            _equation.Value,
            _alphaFunction,
            _mixingRule,
            _components,
            _kij,
            _volumeTranslation
        );
    }
    
    // ============================================================================
    // CONVENIENCE FACTORY METHODS
    // ============================================================================
    
    /// <summary>
    /// Creates a standard Peng-Robinson EoS with default settings.
    /// Uses PengRobinsonAlpha and classical VanDerWaals mixing.
    /// </summary>
    public static CubicEoS PengRobinson(Component[] components, double[,]? kij = null)
    {
        // Constructs CubicEoS directly rather than through Build, so none of Build's checks run
        // here; kij may be null and there is never a volume translation.
        return new CubicEoS(
            CubicEquation.PengRobinson,
            new PengRobinsonAlpha(),
            new VanDerWaalsMixing(),
            components,
            kij,
            volumeTranslation: null);
    }
    
    /// <summary>
    /// Creates a Peng-Robinson EoS by looking up each component's data in the built-in
    /// compound database.
    /// </summary>
    /// <param name="names">Names of the components to build the EoS from.</param>
    /// <returns>A Peng-Robinson EoS with no binary interaction parameters.</returns>
    public static CubicEoS PengRobinson(params string[] names)
    {
        // A call with a single string[] argument binds to this params overload, so kij is null;
        // pass a kij matrix to reach the overload below.
        return PengRobinson(ComponentDatabase.Get(names), kij: null);
    }

    /// <summary>
    /// Creates a Peng-Robinson EoS by looking up each component's data in the built-in
    /// compound database and applying the given binary interaction parameters.
    /// </summary>
    /// <param name="names">Names of the components to build the EoS from.</param>
    /// <param name="kij">Binary interaction parameter matrix.</param>
    /// <returns>A Peng-Robinson EoS using the supplied k_ij matrix.</returns>
    public static CubicEoS PengRobinson(string[] names, double[,] kij)
    {
        return PengRobinson(ComponentDatabase.Get(names), kij);
    }

    /// <summary>
    /// Creates a Soave-Redlich-Kwong (Graboski-Daubert variant) EoS with default settings.
    /// Uses GraboskiDaubertAlpha and classical VanDerWaals mixing.
    /// </summary>
    public static CubicEoS SRK(Component[] components, double[,]? kij = null)
    {
        // Every SRK factory that takes component data uses GraboskiDaubertAlpha; only
        // SRKSoaveOriginal uses SoaveAlpha.
        return new CubicEoS(
            CubicEquation.SRK,
            new GraboskiDaubertAlpha(),
            new VanDerWaalsMixing(),
            components,
            kij,
            volumeTranslation: null);
    }
    
    /// <summary>
    /// Creates a Soave-Redlich-Kwong EoS by looking up each component's data in the
    /// built-in compound database.
    /// </summary>
    /// <param name="names">Names of the components to build the EoS from.</param>
    /// <returns>An SRK EoS with no binary interaction parameters.</returns>
    public static CubicEoS SRK(params string[] names)
    {
        return SRK(ComponentDatabase.Get(names), kij: null);
    }

    /// <summary>
    /// Creates a Soave-Redlich-Kwong EoS by looking up each component's data in the
    /// built-in compound database and applying the given binary interaction parameters.
    /// </summary>
    /// <param name="names">Names of the components to build the EoS from.</param>
    /// <param name="kij">Binary interaction parameter matrix.</param>
    /// <returns>An SRK EoS using the supplied k_ij matrix.</returns>
    public static CubicEoS SRK(string[] names, double[,] kij)
    {
        return SRK(ComponentDatabase.Get(names), kij);
    }

    /// <summary>
    /// Creates a Soave-Redlich-Kwong EoS with the original Soave polynomial alpha
    /// (<see cref="SoaveAlpha"/>) rather than the Graboski-Daubert variant used by
    /// <see cref="SRK(Component[], double[,])"/>.
    /// </summary>
    /// <param name="components">Components to build the EoS from.</param>
    /// <param name="kij">Binary interaction parameter matrix, or null for none.</param>
    /// <returns>An SRK EoS using <see cref="SoaveAlpha"/>, <see cref="VanDerWaalsMixing"/> and no volume translation.</returns>
    public static CubicEoS SRKSoaveOriginal(Component[] components, double[,]? kij = null)
    {
        return new CubicEoS(
            CubicEquation.SRK,
            new SoaveAlpha(),
            new VanDerWaalsMixing(),
            components,
            kij,
            volumeTranslation: null);
    }
    
    /// <summary>
    /// Creates a single-component PR EoS.
    /// </summary>
    public static CubicEoS PengRobinson(double Tc, double Pc, double omega)
    {
        // Uses the CubicEoS constructor that takes one-element Tc, Pc and omega arrays instead of
        // Component objects.
        return new CubicEoS(
            CubicEquation.PengRobinson,
            new PengRobinsonAlpha(),
            new VanDerWaalsMixing(),
            new[] { Tc },
            new[] { Pc },
            new[] { omega },
            kij: null,
            volumeTranslation: null);
    }
    
    /// <summary>
    /// Creates a single-component SRK EoS.
    /// </summary>
    public static CubicEoS SRK(double Tc, double Pc, double omega)
    {
        // Like the component-based SRK factories, this one uses GraboskiDaubertAlpha, not
        // SoaveAlpha.
        return new CubicEoS(
            CubicEquation.SRK,
            new GraboskiDaubertAlpha(),
            new VanDerWaalsMixing(),
            new[] { Tc },
            new[] { Pc },
            new[] { omega },
            kij: null,
            volumeTranslation: null);
    }
}
