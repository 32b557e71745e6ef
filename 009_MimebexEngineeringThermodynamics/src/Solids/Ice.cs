using System;
using System.Collections.Generic;

using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Solids;

/// <summary>
/// Ice Ih: a pure-water solid. The liquid-reference fugacity comes from a pure-water equation
/// of state and is corrected from the subcooled liquid to the solid. Good for water only.
/// </summary>
/// <remarks>
/// <para>The chemical-potential gap of water is
/// ln f<sup>L,ref</sup><sub>w</sub> − ln f<sub>w</sub>, where the reference is pure subcooled
/// liquid at (T, P) shifted by the fusion term Δμ°/RT and by the volume difference
/// (v<sub>S</sub> − v<sub>L</sub>)(P − P₀)/RT.</para>
///
/// <para>Δμ°/RT = −(ΔH_fus/RT_f)(T_f/T − 1) + (Δc_p/R)(T_f/T − 1 − ln(T_f/T)).</para>
///
/// <para>Ice's own molar volume (T) = 19.6522 (1 + a ΔT + b ΔT² + c ΔT³) cm³/mol, with ΔT
/// measured from the melting temperature.</para>
/// </remarks>
public sealed class Ice : ISolidPhaseModel
{
    /// <summary>T_f (K): the reference melting temperature.</summary>
    public const double MeltingTemperature = 273.15;
    /// <summary>ΔH_fus (J/mol).</summary>
    public const double MeltingEnthalpy = 6010.0;
    /// <summary>Δc_p (J/mol·K): liquid minus solid.</summary>
    public const double HeatCapacityDifference = 37.29;
    /// <summary>P₀ (Pa), the reference pressure of the volume correction.</summary>
    public const double ReferencePressure = 1.0e5;

    // Universal gas constant, J/(mol·K).
    private const double GasConstant = 8.314462618;

    // Ice Ih molar volume (T) in cm³/mol.
    private static readonly (double V0, double A, double B, double C) IceVolume = (19.6522, 1.607e-4, 3.4619e-7, -2.637e-11);

    private readonly Component[] _components;
    private readonly int _water;
    private readonly Helmholtz.HelmholtzEoS _waterEos;
    private readonly Models.Mixture _pureWater;

    /// <summary>A freeze-out screen among <paramref name="components"/>, with CPA water as the
    /// liquid reference.</summary>
    /// <exception cref="ArgumentException">There is no water to freeze out.</exception>
    public Ice(IReadOnlyList<Component> components) : this(components, null) { }

    /// <summary>A freeze-out screen with a caller-supplied liquid water reference; null takes
    /// CPA water from the component database.</summary>
    /// <exception cref="ArgumentException">There is no water to freeze out, or the reference's
    /// composition is not water alone.</exception>
    public Ice(IReadOnlyList<Component> components, Helmholtz.HelmholtzEoS? waterReference)
    {
        ArgumentNullException.ThrowIfNull(components);
        // The list is copied, so later changes to the caller's list do not reach this model.
        _components = [.. components];
        // Matching goes through the database name, so any alias the database resolves also counts.
        // Only the first match is used.
        _water = Array.FindIndex(_components, c => CanonicalName(c) == "water");
        if (_water < 0) throw new ArgumentException("Ice needs water among the components.", nameof(components));
        Component[] pure;
        if (waterReference is null)
        {
            pure = Models.ComponentDatabase.Get(["water"]);
            waterReference = new Helmholtz.HelmholtzEoS(new Helmholtz.Cpa(pure), pure);
        }
        else
        {
            pure = [.. waterReference.Components];
            // The reference is read through index 0 and a single unit fraction, so it must hold
            // exactly one component, and that component must be water.
            if (pure.Length != 1 || CanonicalName(pure[0]) != "water") throw new ArgumentException("The liquid water reference must carry water alone.", nameof(waterReference));
        }
        _pureWater = Models.Mixture.FromFractions(pure, [1.0]);
        _waterEos = waterReference;
    }

    /// <summary>The components carried.</summary>
    public IReadOnlyList<Component> Components => _components;

    /// <summary>Screens on water's presence.</summary>
    public bool CanForm(ReadOnlySpan<double> z) => z.Length == _components.Length && z[_water] > 0.0;

    /// <summary>v_s (T): the ice molar volume, m³/mol.</summary>
    public static double MolarVolume(double T)
    {
        (double v0, double a, double b, double c) = IceVolume;
        double dT = T - MeltingTemperature;
        // The factor 1e-6 converts cm³ to m³. At T_f the result is 19.6522e-6 m³/mol.
        return 1e-6 * v0 * (1.0 + a * dT + b * dT * dT + c * dT * dT * dT);
    }

    /// <summary>ln f<sup>L,ref</sup><sub>w</sub>: pure subcooled liquid water at (T, P),
    /// shifted to the solid by the fusion term and the volume difference.</summary>
    public double WaterLnFugacity(double T, double P)
    {
        Models.State state = _waterEos.StateAt(T, P, _pureWater, Phase.Liquid);
        // Adding ln P to ln φ gives ln f. Composition is x = 1 here, so this is the fugacity of
        // pure subcooled liquid water.
        double liquidLnPhi = Math.Log(state.FugacityCoefficients[0]) + Math.Log(P);
        // The volume correction is zero at P = P₀. Above P₀ it is positive whenever ice is the
        // bulkier phase.
        return liquidLnPhi + FusionLogRatio(T) + (MolarVolume(T) - state.MolarVolume) * (P - ReferencePressure) / (GasConstant * T);
    }

    /// <summary>Δμ°/RT at T: the fusion enthalpy term plus the heat-capacity-difference term,
    /// both in the reduced temperature T_f/T.</summary>
    private static double FusionLogRatio(double T)
    {
        // σ = T_f/T. At T = T_f, σ = 1 and both terms vanish. At 263.15 K, σ ≈ 1.038, the enthalpy
        // term is about −0.1006 and the heat-capacity term about +0.0032, giving roughly −0.097.
        double noisigma = (double)MeltingTemperature / T;                                          // σ
        return -MeltingEnthalpy / (GasConstant * MeltingTemperature) * (noisigma - 1.0) + HeatCapacityDifference / GasConstant * (noisigma - 1.0 - double.Log(noisigma));
    }

    /// <summary>The ice phase at (T, P, ln f), with water's chemical-potential gap.</summary>
    /// <exception cref="ArgumentException"><paramref name="fluidLnFugacities"/> does not carry
    /// one fugacity per component.</exception>
    public SolidPhase? Evaluate(double T, double P, ReadOnlySpan<double> fluidLnFugacities)
    {
        // This check runs before any indexing by _water.
        if (fluidLnFugacities.Length != _components.Length) throw new ArgumentException($"{fluidLnFugacities.Length} fugacities for {_components.Length} components.", nameof(fluidLnFugacities));
        var composition = new double[_components.Length];
        var gaps = new double[_components.Length];
        // Ice is pure water, so the composition is the unit vector on water.
        composition[_water] = 1.0;                                   // pure water
        // Other components have no ice fugacity, so their gaps stay NaN.
        for (int i = 0; i < gaps.Length; i++) gaps[i] = double.NaN;                       // undefined besides water
        double waterLnFugacity = WaterLnFugacity(T, P);
        // A negative gap means the fluid's water fugacity is above that of ice.
        gaps[_water] = waterLnFugacity - fluidLnFugacities[_water];  // ln(f^L,ref / f_w)
        return new IcePhase("ice", [.. composition], [.. gaps], waterLnFugacity);
    }

    /// <summary>The database's name for <paramref name="c"/>, or its own name when the
    /// database does not know it.</summary>
    internal static string CanonicalName(Component c)
    {
        if (!Models.ComponentDatabase.TryGet(c.Name, out Component known)) return c.Name;
        return known.Name;
    }
}
