using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Process;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;

namespace Mimebex.Engineering.VFP.Providers;

/// <summary>
/// A <see cref="IVfpFluidProvider"/> that takes interfacial tension from a
/// two-phase equilibrium flash of a process feed and the remaining state
/// from correlation scalars.
/// </summary>
public sealed class EquilibriumTensionProvider : IVfpFluidProvider
{
    private readonly IFluidPackage _package;
    private readonly Quantity[] _flows;
    private readonly Temperature _feedTemperature;
    private readonly Density _gasDensity;
    private readonly Viscosity _gasViscosity;
    private readonly Density _liquidDensity;
    private readonly Viscosity _liquidViscosity;
    private readonly VolumeFactor _oilFvf;
    private readonly VolumeFactor _gasFvf;
    private readonly SolutionRelation _solutionGor;

    /// <summary>
    /// Construct a provider that recovers surface tension from a flash of
    /// <paramref name="feed"/> and combines it with fixed correlation values.
    /// </summary>
    /// <param name="feed">
    /// Process stream whose composition and thermodynamic package supply the
    /// surface tension of each phase at the evaluated pressure.
    /// </param>
    /// <param name="gasDensity">Gas density at feed conditions.</param>
    /// <param name="gasViscosity">Gas viscosity at feed conditions.</param>
    /// <param name="liquidDensity">Oil density at feed conditions.</param>
    /// <param name="liquidViscosity">Oil viscosity at feed conditions.</param>
    /// <param name="oilFVF">Oil formation volume factor, bbl/stb.</param>
    /// <param name="gasFVF">Dry-gas formation volume factor, rm³/sm³.</param>
    /// <param name="solutionGOR">Solution gas-oil ratio, scf/stb.</param>
    public EquilibriumTensionProvider(
        MaterialStream feed,
        Density gasDensity, Viscosity gasViscosity,
        Density liquidDensity, Viscosity liquidViscosity,
        VolumeFactor oilFVF, VolumeFactor gasFVF,
        SolutionRelation solutionGOR)
    {
        // Arguments are only null-checked, and their values reach VfpFluidState unchanged.
        ArgumentNullException.ThrowIfNull(feed);
        ArgumentNullException.ThrowIfNull(gasDensity);
        ArgumentNullException.ThrowIfNull(gasViscosity);
        ArgumentNullException.ThrowIfNull(liquidDensity);
        ArgumentNullException.ThrowIfNull(liquidViscosity);
        ArgumentNullException.ThrowIfNull(oilFVF);
        ArgumentNullException.ThrowIfNull(gasFVF);
        ArgumentNullException.ThrowIfNull(solutionGOR);
        _package = feed.Package;
        // The flows are copied now, so later flashes use this composition even if the stream
        // changes.
        _flows = new Quantity[feed.MolarFlows.Count];
        for (int i = 0; i < _flows.Length; i++)
            _flows[i] = Quantity.MolePerSecond(feed.MolarFlows[i]);
        // This is the temperature the one-argument GetState uses.
        _feedTemperature = Temperature.FromDegK(feed.Temperature);
        _gasDensity = gasDensity;
        _gasViscosity = gasViscosity;
        _liquidDensity = liquidDensity;
        _liquidViscosity = liquidViscosity;
        _oilFvf = oilFVF;
        _gasFvf = gasFVF;
        _solutionGor = solutionGOR;
    }

    /// <summary>
    /// Return the fluid state at pressure <paramref name="p"/> and the feed
    /// temperature.
    /// </summary>
    public VfpFluidState GetState(Pressure p) => GetState(p, _feedTemperature);

    /// <summary>
    /// Flash the stored feed isothermally at temperature
    /// <paramref name="t"/> and pressure <paramref name="p"/> and return the
    /// fluid state with the recovered interfacial tension.
    /// </summary>
    public VfpFluidState GetState(Pressure p, Temperature t)
    {
        ArgumentNullException.ThrowIfNull(p);
        ArgumentNullException.ThrowIfNull(t);
        // Nothing is cached, so each call runs a new flash. The flows are passed as a fresh array
        // copy.
        var flashed = MaterialStream.FromTP(_package, Quantity.Kelvin(t.DegK), Quantity.Pascal(p.Pa), [.. _flows]);
        // Only the interfacial tension depends on pressure and temperature. Densities,
        // viscosities, volume factors and GOR keep their constructor values at every point.
        double surfaceTension = flashed.InterfacialTension;
        return new VfpFluidState(
            _gasDensity, _gasViscosity,
            _liquidDensity, _liquidViscosity,
            InterfacialTension.FromNewtonPerMetre(surfaceTension), _oilFvf, _gasFvf, _solutionGor);
    }
}
