using System;
using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos.VolumeTranslation;

/// <summary>
/// A volume translation carrying an individual shift per component.
/// </summary>
/// <remarks>
/// The mixture shift is the mole-fraction-weighted sum of the stored component shifts.
/// </remarks>
public sealed class ExplicitVolumeTranslation : IVolumeTranslation
{
    private readonly double[] _shifts;

    /// <summary>Per-component shifts, m³/mol.</summary>
    public IReadOnlyList<double> ComponentShifts => _shifts;

    /// <param name="componentShifts">One m³/mol shift per component.</param>
    public ExplicitVolumeTranslation(double[] componentShifts)
    {
        ArgumentNullException.ThrowIfNull(componentShifts);
        // An empty shift list would describe no components.
        if (componentShifts.Length == 0)
            throw new ArgumentException(
                "Explicit volume translation needs at least one shift.", nameof(componentShifts));
        // A single NaN or infinite shift would make every mixture sum non-finite.
        foreach (var c in componentShifts)
        {
            if (!double.IsFinite(c))
                throw new ArgumentException(
                    "Explicit volume translation shifts must all be finite.", nameof(componentShifts));
        }
        // The array is copied so that later changes to the caller's array cannot alter the stored
        // shifts.
        _shifts = (double[])componentShifts.Clone();
    }

    /// <summary>
    /// Shifts computed from critical constants, using <see cref="PenelouxTranslation"/>'s
    /// component correlation — the same shift <see cref="PenelouxTranslation.MixtureCorrection"/>
    /// applies, attributed to the component that carries it.
    /// </summary>
    public static ExplicitVolumeTranslation FromPeneloux(double[] Tc, double[] Pc, double[] omega)
    {
        ArgumentNullException.ThrowIfNull(Tc);
        ArgumentNullException.ThrowIfNull(Pc);
        ArgumentNullException.ThrowIfNull(omega);
        // The three arrays are index-parallel, one entry per component.
        if (Tc.Length != Pc.Length || Tc.Length != omega.Length)
            throw new ArgumentException(
                $"Tc, Pc and omega must describe the same components: got {Tc.Length}, {Pc.Length}, {omega.Length}.");

        var shifts = new double[Tc.Length];
        for (var i = 0; i < shifts.Length; i++)
            shifts[i] = PenelouxTranslation.ComponentCorrection(Tc[i], Pc[i], omega[i]);
        // The constructor validates the results, so a non-finite correlation value throws here.
        return new ExplicitVolumeTranslation(shifts);
    }

    /// <summary>
    /// Shifts from per-component dimensionless shift parameters.
    /// </summary>
    /// <remarks>
    /// Each parameter multiplies the component's covolume,
    /// <c>OmegaB * R * Tc / Pc</c>.
    /// </remarks>
    public static ExplicitVolumeTranslation FromShiftParameters(
        double[] shiftParameters, double[] Tc, double[] Pc, CubicEquation equation)
    {
        ArgumentNullException.ThrowIfNull(shiftParameters);
        ArgumentNullException.ThrowIfNull(Tc);
        ArgumentNullException.ThrowIfNull(Pc);
        if (shiftParameters.Length != Tc.Length || Tc.Length != Pc.Length)
            throw new ArgumentException(
                $"Shift parameters, Tc and Pc must describe the same components: got " +
                $"{shiftParameters.Length}, {Tc.Length}, {Pc.Length}.");

        var shifts = new double[Tc.Length];
        for (var i = 0; i < shifts.Length; i++)
            shifts[i] = shiftParameters[i] * equation.OmegaB *
                        8.314462618 * Tc[i] / Pc[i];
        return new ExplicitVolumeTranslation(shifts);
    }

    public string Name => "Explicit";

    /// <remarks>
    /// A mixture shift is <c>sum z_i * c_i</c>. The composition must have exactly one
    /// mole fraction per stored shift.
    /// </remarks>
    public double MixtureCorrection(double[] z, double[] Tc, double[] Pc, double[] omega)
    {
        ArgumentNullException.ThrowIfNull(z);
        // Tc, Pc and omega are ignored because the shifts are already stored; only the component
        // count must agree.
        if (z.Length != _shifts.Length)
            throw new ArgumentException(
                $"Explicit volume translation holds {_shifts.Length} shift(s) but the mixture has {z.Length} component(s).",
                nameof(z));

        double sum = 0.0;
        for (var i = 0; i < z.Length; i++)
            sum += z[i] * _shifts[i];
        return sum;
    }
}
