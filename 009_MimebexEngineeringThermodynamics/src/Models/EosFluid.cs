using System;
using System.Collections.Generic;
using System.Linq;
using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Eos.Builders;
using Mimebex.Engineering.Thermodynamics.Eos.VolumeTranslation;

namespace Mimebex.Engineering.Thermodynamics.Models;

/// <summary>
/// The serialisable exchange shape of a cubic EoS mixture: component records in
/// order, with their mole fractions, and the names of the model that specifies it.
/// ToModel maps it onto an EosFluidModel; FromModel maps back.
/// </summary>
public sealed class EosFluid
{
    public required IReadOnlyList<EosFluidComponent> Components { get; init; }

    public required string Equation { get; init; }

    public required string Alpha { get; init; }

    public required string Mixing { get; init; }

    /// <summary>Binary interaction matrix as nested rows. Null when there is none.</summary>
    public double[][] Kij { get; init; }

    public string VolumeTranslation { get; init; }

    /// <summary>Per-component volume shifts, required exactly when VolumeTranslation = "Explicit".</summary>
    public double[] VolumeShifts { get; init; }

    /// <summary>
    /// Warnings for the equation and volume translation this fluid names.
    /// </summary>
    public IReadOnlyList<string> Warnings => ModelWarnings.For(Equation, VolumeTranslation);

    /// <summary>Builds a Peng-Robinson fluid from compound names, resolved against the
    /// component database; kij is optional.</summary>
    public static EosFluid PengRobinson(string[] names, double[] moleFractions, double[,] kij = null)
    {
        return PengRobinson(ComponentDatabase.Get(names), moleFractions, kij);
    }

    /// <summary>Builds a Peng-Robinson fluid from identified components through the
    /// cubic EoS builder; kij is optional.</summary>
    public static EosFluid PengRobinson(Component[] components, double[] moleFractions, double[,] kij = null)
    {
        Mixture mixture = Mixture.FromFractions(components, moleFractions);
        return FromModel(mixture, CubicEoSBuilder.PengRobinson(components, kij));
    }

    /// <summary>Builds a (default-alpha) SRK fluid from compound names; see <see cref="PengRobinson(string[], double[], double[,])"/>.</summary>
    public static EosFluid Srk(string[] names, double[] moleFractions, double[,] kij = null)
    {
        return Srk(ComponentDatabase.Get(names), moleFractions, kij);
    }

    /// <summary>Builds a Soave-Redlich-Kwong fluid; see <see cref="PengRobinson(Component[], double[], double[,])"/>.</summary>
    public static EosFluid Srk(Component[] components, double[] moleFractions, double[,] kij = null)
    {
        Mixture mixture = Mixture.FromFractions(components, moleFractions);
        return FromModel(mixture, CubicEoSBuilder.SRK(components, kij));
    }

    /// <summary>
    /// The inverse of ToModel: components, the model names, the kij copy as a
    /// nested exchange array, and the Explicit-volume-translation unpacking into
    /// VolumeTranslation plus VolumeShifts.
    /// </summary>
    public static EosFluid FromModel(Mixture mixture, CubicEoS eos)
    {
        ArgumentNullException.ThrowIfNull(mixture);
        ArgumentNullException.ThrowIfNull(eos);
        // Checked first, so a mismatched mixture and EoS fail before any records are built.
        eos.ValidateConsistentWith(mixture);
        // Same fraction rule as ToModel, so a fluid returned here passes ToModel's check.
        CompositionChecks.RequireFractions(mixture.MoleFractions);

        Component[] components = mixture.GetComponents();
        double[] moleFractions = mixture.GetMoleFractions();
        int n = mixture.N;

        EosFluidComponent[] records = new EosFluidComponent[n];
        for (int i = 0; i < n; i++)
        {
            records[i] = new EosFluidComponent(components[i], moleFractions[i]);
        }

        double[] shifts = null;
        if (eos.VolumeTranslation is ExplicitVolumeTranslation explicitT)
        {
            // The spread copies the shifts, so the exchange object never shares that array with
            // the translation.
            shifts = [.. explicitT.ComponentShifts];
        }

        return new EosFluid
        {
            Components = records,
            Equation = eos.Equation.Name,
            Alpha = eos.AlphaFunction.Name,
            Mixing = eos.MixingRule.Name,
            Kij = CopyKij(eos.Kij),
            VolumeTranslation = eos.VolumeTranslation?.Name,
            VolumeShifts = shifts
        };
    }

    /// <summary>
    /// Resolves the exchange shape into the Mixture and the CubicEoS. The names
    /// resolve through the strategy catalog, Kij is rebuilt as a rectangular
    /// matrix, and the volume translation is "Explicit" with VolumeShifts, none
    /// when the name is empty, or a catalog entry otherwise.
    /// </summary>
    public EosFluidModel ToModel()
    {
        // Checked here so an absent list throws this message and not a null dereference in the
        // loop.
        if (Components == null || Components.Count == 0)
        {
            throw new ArgumentException("EosFluid requires at least one component.");
        }

        int n = Components.Count;
        Component[] components = new Component[n];
        double[] z = new double[n];
        for (int i = 0; i < n; i++)
        {
            // A null entry is reported with its index rather than failing later inside Mixture.
            EosFluidComponent record = Components[i] ?? throw new ArgumentException($"Component {i} is null.");
            components[i] = record.Component;
            z[i] = record.MoleFraction;
        }

        // Validated before the Mixture and the strategies are built, so bad fractions fail first.
        CompositionChecks.RequireFractions(z);

        Mixture mixture = Mixture.FromFractions(components, z);
        CubicEoS eos = new(
            StrategyCatalog.Equation(Equation),
            StrategyCatalog.Alpha(Alpha),
            StrategyCatalog.Mixing(Mixing),
            components,
            ToRectangular(Kij, n),
            ResolveVolumeTranslation(VolumeTranslation, VolumeShifts, n));
        return new EosFluidModel(mixture, eos);
    }

    /// <summary>The copy of kij as the exchange type's nested jagged
    /// array; null when there is no interaction matrix.</summary>
    private static double[][] CopyKij(double[,] kij)
    {
        if (kij == null)
        {
            return null;
        }

        // Only the first dimension is read: the matrix is taken to be n by n.
        int n = kij.GetLength(0);
        double[][] rows = new double[n][];
        for (int r = 0; r < n; r++)
        {
            rows[r] = new double[n];
            for (int c = 0; c < n; c++)
            {
                rows[r][c] = kij[r, c];
            }
        }

        return rows;
    }

    /// <summary>The inverse of CopyKij: the exchange type's jagged kij as the
    /// rectangular double[,] the builders consume; null when there is none.</summary>
    private static double[,] ToRectangular(double[][] kij, int n)
    {
        if (kij == null)
        {
            return null;
        }

        // Exactly n rows, each non-null and of length n; any ragged shape throws.
        if (kij.Length != n)
        {
            throw new ArgumentException($"kij must be {n} x {n}, got {kij.Length} rows.");
        }

        double[,] matrix = new double[n, n];
        for (int r = 0; r < n; r++)
        {
            if (kij[r] == null || kij[r].Length != n)
            {
                throw new ArgumentException($"kij row {r} must have length {n}.");
            }

            for (int c = 0; c < n; c++)
            {
                // NaN and infinities are rejected here because the rectangular copy is handed
                // straight to CubicEoS.
                if (!double.IsFinite(kij[r][c]))
                {
                    throw new ArgumentException($"kij[{r},{c}] must be finite.");
                }

                matrix[r, c] = kij[r][c];
            }
        }

        return matrix;
    }

    /// <summary>
    /// The catalog inverse of VolumeTranslation plus VolumeShifts: no name gives no translation,
    /// "Explicit" reads the shifts positionally, and shifts with any other translation are rejected.
    /// </summary>
    private static IVolumeTranslation ResolveVolumeTranslation(string name, double[] shifts, int n)
    {
        if (string.IsNullOrEmpty(name))
        {
            // With no name, a null or empty shifts array is accepted and means no translation.
            if (shifts != null && shifts.Length > 0)
            {
                throw new ArgumentException("Volume shifts require VolumeTranslation = \"Explicit\".");
            }

            return null;
        }

        // Ordinal, case-sensitive match: "explicit" falls through to the catalog lookup.
        if (name == "Explicit")
        {
            if (shifts == null)
            {
                throw new ArgumentException("Explicit volume translation requires VolumeShifts, [m3/mol].");
            }

            // Shifts are matched to components by position, so the length must be n.
            if (shifts.Length != n)
            {
                throw new ArgumentException(
                    $"VolumeShifts length ({shifts.Length}) must match the component count ({n}).");
            }

            return new ExplicitVolumeTranslation(shifts);
        }

        // Unlike the unnamed case, even an empty shifts array is rejected here.
        if (shifts != null)
        {
            throw new ArgumentException($"Volume shifts belong on Explicit translation, not '{name}'.");
        }

        return StrategyCatalog.VolumeTranslation(name);
    }
}

/// <summary>One component of an EosFluid, a compound record plus its mole fraction.</summary>
public sealed record EosFluidComponent(Component Component, double MoleFraction);
