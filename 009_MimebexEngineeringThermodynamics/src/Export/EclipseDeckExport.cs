namespace Mimebex.Engineering.Thermodynamics.Export;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using Eos;
using Eos.VolumeTranslation;
using Experiments;
using Abstractions;
using Models;

/// <summary>
/// Eclipse-style property-deck text export for an EoS fitted by
/// <see cref="TuningSession.Export"/>: <see cref="Compositional"/> emits the
/// fitted per-component tables plus a <c>BIC</c> matrix; <see cref="BlackOil"/>
/// emits <c>PVTO</c>/<c>PVDG</c>/<c>DENSITY</c> tables under a separator schedule
/// via <see cref="BlackOilTableBuilder"/>.
/// </summary>
/// <remarks>
/// <para>
/// Both exports carry the model's <see cref="CubicEoS.Warnings"/> in a header
/// comment block, so a fitted/imported state is plainly labelled, never made to
/// look like a validated one. Neither export writes the <c>INIT</c> section
/// Eclipse needs to initialize on its own: both are <b>property-table builders
/// meant to be pasted into an existing deck that already has its own grid and
/// state</b>, not self-contained runnable decks.
/// </para>
/// <para>
/// The compositional deck is built entirely from the solved mixture's own
/// per-component critical properties (Tc/Pc/omega/Mw, plus boiling point and
/// critical volume where present), so it does not need the source
/// <see cref="Composition.CharacterizationPipeline"/> itself.
/// </para>
/// </remarks>
public static class EclipseDeckExport
{
    /// <summary>
    /// Emits an Eclipse-style compositional-EoS deck for a solved, M-dimension-
    /// consistent model and mixture: <c>CNAMES/TCRIT/PCRIT/ACF/MW/ZI</c>, an
    /// optional <c>TBOIL/VCRIT/SSHIFT/PARACHOR</c> when present/derivable, and a
    /// <c>BIC</c> matrix when <paramref name="model"/>'s
    /// <see cref="CubicEoS.Kij"/> is non-null. See
    /// <see cref="CubicEoS.ValidateConsistentWith"/>: throws rather than writing
    /// a dimensionally-wrong deck if <paramref name="model"/> was fitted for a
    /// different N.
    /// </summary>
    /// <param name="model">The fitted (or hand-built) cubic equation of state.</param>
    /// <param name="mixture">The mixture the model is being deck-exported for; supplies the components and the <c>ZI</c> composition.</param>
    /// <param name="units">Output unit system.</param>
    /// <returns>The deck text.</returns>
    /// <exception cref="ArgumentNullException">Any argument is null.</exception>
    /// <exception cref="ArgumentException">
    /// <paramref name="model"/> was fitted for a different component count than
    /// <paramref name="mixture"/> (never a silent truncation or padding).
    /// </exception>
    /// <remarks>
    /// <para>
    /// <b>SSHIFT.</b> Omitted when <paramref name="model"/> has no volume
    /// translation at all, or carries one other than a Péneloux or explicit
    /// per-component translation. With a per-component volume correction
    /// (<c>c_i</c>), Eclipse's dimensionless SSHIFT coefficient is exported as
    /// <c>c_i/b_i</c>.
    /// </para>
    /// <para>
    /// <b>VCRIT.</b> Omitted if any component lacks a critical volume (not every
    /// correlation provides one). <c>BIC</c> is omitted when the model has no
    /// interaction-parameter matrix.
    /// </para>
    /// </remarks>
    public static string Compositional(CubicEoS model, Mixture mixture, EclipseUnitSystem units)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(mixture);

        // Throws before anything is written when component counts differ, so no partial deck is
        // returned.
        model.ValidateConsistentWith(mixture);

        var components = mixture.GetComponents();
        var z = mixture.GetMoleFractions();

        var sb = new StringBuilder();
        sb.AppendLine($"-- Mimebex.Engineering.Thermodynamics compositional export ({units})");
        foreach (var warning in model.Warnings)
        {
            sb.AppendLine($"-- WARNING: {warning}");
        }

        // The unit keyword comes ahead of every table, so all following values are read in that
        // system.
        sb.AppendLine(units == EclipseUnitSystem.Si ? "METRIC" : "FIELD");
        sb.AppendLine();

        AppendKeyword(sb, "NCOMPS", new[] { components.Length.ToString(CultureInfo.InvariantCulture) });

        // Written bare: Eclipse's EOS keyword never takes an interaction-rule
        // suffix (see EosKeyword) — the mixing rule belongs in the BIC matrix.
        var eosKeyword = EosKeyword(model.Equation.Name);
        if (eosKeyword is null)
        {
            sb.AppendLine($"-- omitted EOS: equation '{model.Equation.Name}' has no Eclipse keyword");
        }
        else
        {
            AppendKeyword(sb, "EOS", new[] { eosKeyword });
        }

        // Items are joined with spaces, so a space inside a name would split it into two items.
        // Only spaces are replaced.
        AppendKeyword(sb, "CNAMES", components.Select(c => SanitizeName(c.Name)).ToArray());
        AppendKeyword(sb, "TCRIT", components.Select(c => F(EclipseUnits.Temperature(c.Tc, units))).ToArray());
        AppendKeyword(sb, "PCRIT", components.Select(c => F(EclipseUnits.Pressure(c.Pc, units))).ToArray());
        AppendKeyword(sb, "ACF", components.Select(c => F(c.Omega)).ToArray());
        // kg/kmol, numerically identical to g/mol — Eclipse never takes an
        // alternate mass unit on its MW keyword.
        AppendKeyword(sb, "MW", components.Select(c => F(c.Mw * 1000.0)).ToArray());

        // All-or-nothing, because each keyword needs exactly one value per component. A single
        // missing boiling point drops the whole keyword.
        if (components.All(c => c.Tb is not null))
        {
            AppendKeyword(sb, "TBOIL", components.Select(c => F(EclipseUnits.Temperature(c.Tb!.Value, units))).ToArray());
        }
        else
        {
            sb.AppendLine("-- omitted TBOIL: one or more components have no boiling point");
        }

        if (components.All(c => c.Vc is not null))
        {
            AppendKeyword(sb, "VCRIT", components.Select(c => F(EclipseUnits.MolarVolume(c.Vc!.Value, units))).ToArray());
        }
        else
        {
            sb.AppendLine("-- omitted VCRIT: one or more components have no critical volume");
        }

        // Corrections come first, so the null and unmapped translation cases below each get their
        // own comment line.
        if (TryComponentCorrections(model.VolumeTranslation, components, out var corrections))
        {
            AppendKeyword(sb, "SSHIFT", DimensionlessShifts(model.Equation.OmegaB, components, corrections));
        }
        else if (model.VolumeTranslation is not null)
        {
            sb.AppendLine($"-- omitted SSHIFT: volume translation '{model.VolumeTranslation.Name}' has no Eclipse mapping");
        }
        else
        {
            sb.AppendLine("-- omitted SSHIFT: model has no volume translation");
        }

        // A parachor must be present and also positive. A zero or negative value drops the keyword
        // for every component.
        if (components.All(c => c.Parachor is not null && c.Parachor.Value > 0))
        {
            AppendKeyword(sb, "PARACHOR", components.Select(c => F(c.Parachor!.Value)).ToArray());
        }
        else
        {
            sb.AppendLine("-- omitted PARACHOR: one or more components have no parachor");
        }

        // Written as the mixture holds it, with no renormalization here.
        AppendKeyword(sb, "ZI", z.Select(F).ToArray());

        if (model.Kij is not null)
        {
            sb.AppendLine("BIC");
            // Only the lower triangle is read. Row i holds Kij[i, j] for j < i, so 3 components
            // give rows of 1 and 2 values. The diagonal and upper entries are never written, and a
            // 1-component model emits an empty table.
            for (int i = 1; i < components.Length; i++)
            {
                var row = new string[i];
                for (int j = 0; j < i; j++)
                {
                    row[j] = F(model.Kij[i, j]);
                }

                // Rows carry no slash of their own. The single "/" below closes the whole matrix.
                sb.AppendLine("  " + string.Join("  ", row));
            }

            sb.AppendLine("/");
            sb.AppendLine();
        }

        return sb.ToString();
    }

    /// <summary>
    /// Emits an Eclipse-style black-oil deck (<c>PVTO/PVDG/DENSITY</c>) by driving
    /// a full pressure sweep ending in a separator schedule — see
    /// <see cref="BlackOilTableBuilder"/>, which does all the flashing this method
    /// formats.
    /// </summary>
    /// <param name="model">The fitted (or hand-built) cubic equation of state.</param>
    /// <param name="mixture">The reservoir-fluid mixture to emit a table for.</param>
    /// <param name="temperatureK">Sweep/standard temperature in K.</param>
    /// <param name="pressuresPa">
    /// Reservoir pressures in Pa (see <see cref="BlackOilTableBuilder.Build"/>).
    /// </param>
    /// <param name="separatorStages">
    /// <c>(Pa, K)</c> separator stages — see <see cref="BlackOilTableBuilder.Build"/>.
    /// </param>
    /// <param name="units">Output unit system.</param>
    /// <returns>The deck text.</returns>
    /// <remarks>
    /// Delegates the whole flash to <see cref="BlackOilTableBuilder"/> and then
    /// <b>formats a table it did not compute itself</b> through
    /// <see cref="FormatBlackOil(CompositionalBlackOilTable, EclipseUnitSystem, IReadOnlyList{string}?)"/> —
    /// so the deck this emits and the structured table can never disagree about
    /// the rows themselves, only about how the deck spells them.
    /// </remarks>
    public static string BlackOil(CubicEoS model, Mixture mixture, double temperatureK, double[] pressuresPa,
        (double Pressure, double K)[] separatorStages, EclipseUnitSystem units)
    {
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(mixture);
        ArgumentNullException.ThrowIfNull(pressuresPa);
        ArgumentNullException.ThrowIfNull(separatorStages);

        var builder = new BlackOilTableBuilder(model, mixture, null);
        var table = builder.Build(temperatureK, pressuresPa, separatorStages);
        // The model's warnings go to the formatter, so the black-oil header labels them the same
        // way the compositional one does.
        return FormatBlackOil(table, units, model.Warnings);
    }

    /// <summary>
    /// Formats an already-computed <see cref="CompositionalBlackOilTable"/> as an
    /// Eclipse-style <c>PVTO/PVDG/DENSITY</c> deck. The structured table is the
    /// source of truth (SI-normalized, never parsed back from this text); this
    /// method only spells it.
    /// </summary>
    public static string FormatBlackOil(CompositionalBlackOilTable table, EclipseUnitSystem units,
        IReadOnlyList<string>? warnings = null)
    {
        ArgumentNullException.ThrowIfNull(table);

        var sb = new StringBuilder();
        sb.AppendLine($"-- Mimebex.Engineering.Thermodynamics black-oil export ({units})");
        // A null warnings list counts as no warnings.
        foreach (var warning in warnings ?? Array.Empty<string>())
        {
            sb.AppendLine($"-- WARNING: {warning}");
        }

        sb.AppendLine(units == EclipseUnitSystem.Si ? "METRIC" : "FIELD");
        sb.AppendLine($"-- DLE T = {F(EclipseUnits.Temperature(table.Temperature, units))}  Psat = {F(EclipseUnits.Pressure(table.BubblePointPressure, units))}");
        sb.AppendLine($"-- separator Bo = {F(table.SeparatorBo)}  total GOR (mol/mol) = {F(table.SeparatorTotalGor)}");
        sb.AppendLine($"-- viscosity model: {table.ViscosityModel}");
        // Said once, plainly, so a zero solution GOR is not mistaken for a
        // deck that just happens to have no solution-gas row.
        if (table.UndersaturatedBasis == BlackOilUndersaturatedBasis.NoLiberation)
        {
            sb.AppendLine("-- undersaturated schedule: no step at or below the bubble point, so solution GOR is 0 (NoLiberation)");
        }

        sb.AppendLine();

        // The same reference oil volume converts Rs in every row, so all rows share one volumetric
        // basis.
        var bRefM3 = table.ResidualOilStandardMolarVolume;

        sb.AppendLine("PVTO");
        sb.AppendLine("-- Rs   P   Bo   visco(cP)");
        foreach (var row in table.Rows)
        {
            // Rs (mole basis) -> Sm³/Sm³ or Mscf/stb via oilMolarVolumeStdM3PerMol = bRefM3.
            var rsField = EclipseUnits.SolutionGor(row.SolutionGor, bRefM3, units);
            var pField = EclipseUnits.Pressure(row.Pressure, units);
            var boField = EclipseUnits.OilFormationVolumeFactor(row.OilFormationVolumeFactor);
            var viscoField = EclipseUnits.Viscosity(row.OilViscosity);
            sb.AppendLine($"  {F(rsField)}  {F(pField)}  {F(boField)}  {F(viscoField)} /");
        }

        sb.AppendLine("/");
        sb.AppendLine();

        sb.AppendLine("PVDG");
        sb.AppendLine("-- P   Bg   visco(cP)");
        // A row without liberated gas has no meaningful gas viscosity — the
        // structured table carries NaN, and this deck omits the gas-viscosity
        // column for that row rather than guessing one.
        sb.AppendLine("-- a step with no liberated gas writes Bg = 0 and omits visco; the structured table has NaN, not 0 Pa.s");
        foreach (var row in table.Rows)
        {
            var pField = EclipseUnits.Pressure(row.Pressure, units);
            // A NaN or infinite Bg is written as 0, per the note above, and the structured table
            // keeps its NaN.
            var bgField = EclipseUnits.GasFormationVolumeFactor(double.IsFinite(row.GasFormationVolumeFactor) ? row.GasFormationVolumeFactor : 0.0, units);
            // A non-finite gas viscosity drops the third column, and the row ends after Bg.
            if (double.IsFinite(row.GasViscosity))
            {
                var viscoField = EclipseUnits.Viscosity(row.GasViscosity);
                sb.AppendLine($"  {F(pField)}  {F(bgField)}  {F(viscoField)} /");
            }
            else
            {
                sb.AppendLine($"  {F(pField)}  {F(bgField)} /");
            }
        }

        sb.AppendLine("/");
        sb.AppendLine();

        sb.AppendLine("DENSITY");
        // Only the stock-tank oil density is taken from the table.
        sb.AppendLine($"  {F(EclipseUnits.Density(table.StockTankOilDensity, units))} /");
        sb.AppendLine();

        return sb.ToString();
    }

    /// <summary>
    /// Resolves <paramref name="translation"/> into one signed volume correction
    /// per component, or reports that no per-component mapping exists.
    /// </summary>
    /// <param name="translation">The model's volume translation; may be null.</param>
    /// <param name="components">The deck's pure components (for <c>Tc</c>/<c>Pc</c>), in deck order.</param>
    /// <param name="corrections">Per-component signed corrections in m³/mol, in deck order, when this returns true.</param>
    private static bool TryComponentCorrections(
        IVolumeTranslation? translation,
        Component[] components,
        out double[] corrections)
    {
        switch (translation)
        {
            // Péneloux: each component's correction follows from its own Tc/Pc/omega.
            case PenelouxTranslation:
                // Computed from each component's own Tc, Pc and omega, in deck order.
                corrections = new double[components.Length];
                for (int i = 0; i < components.Length; i++)
                {
                    var component = components[i];
                    corrections[i] = PenelouxTranslation.ComponentCorrection(component.Tc, component.Pc, component.Omega);
                }

                return true;

            // Explicit translation: the shifts are given per component and must
            // match the deck's component count.
            case ExplicitVolumeTranslation explicitTranslation:
                // A count mismatch throws rather than truncating or padding the shifts.
                if (explicitTranslation.ComponentShifts.Count != components.Length)
                {
                    throw new ArgumentException(
                        $"Explicit volume translation holds {explicitTranslation.ComponentShifts.Count} shift(s) " +
                        $"for a {components.Length}-component deck.");
                }

                corrections = explicitTranslation.ComponentShifts.ToArray();
                return true;

            // Every other translation, including null, yields false. The caller tells the null
            // case apart from an unmapped one when writing the omission note.
            default:
                corrections = Array.Empty<double>();
                return false;
        }
    }

    /// <summary>
    /// Eclipse's dimensionless <c>SSHIFT</c>: <c>s_i = c_i / b_i</c>, with
    /// <c>b_i = Ωb·R·Tc_i/Pc_i</c> — a per-component constant, not
    /// mixture-dependent.
    /// </summary>
    private static string[] DimensionlessShifts(double omegaB, Component[] components, double[] corrections)
    {
        var shifts = new string[components.Length];
        for (int i = 0; i < components.Length; i++)
        {
            var c = components[i];
            // R in J/(mol·K), Tc in K and Pc in Pa give b in m³/mol, the same unit as c_i. For
            // example, Ωb = 0.0778, Tc = 190.6 K and Pc = 4.6e6 Pa give b ≈ 2.68e-5 m³/mol.
            var b = omegaB * 8.314462618 * c.Tc / c.Pc;
            var shift = corrections[i] / b;
            // A zero b (Tc = 0) or a NaN correction gives an infinite or NaN shift, which throws
            // instead of writing a non-numeric value.
            if (!double.IsFinite(shift))
            {
                throw new ArgumentException($"Component '{c.Name}' has no finite SSHIFT: c_i/b_i with b_i = Ωb·R·Tc/Pc = {b}.");
            }

            shifts[i] = F(shift);
        }

        return shifts;
    }

    /// <summary>
    /// Eclipse's <c>EOS</c> keyword only accepts <c>PR</c>/<c>SRK</c> — it never
    /// takes an interaction-rule suffix (the mixing rule belongs in the <c>BIC</c>
    /// matrix); any other equation has no keyword.
    /// </summary>
    private static string? EosKeyword(string equationName) => equationName switch
    {
        "Peng-Robinson" => "PR",
        "Soave-Redlich-Kwong" => "SRK",
        _ => null,
    };

    private static string SanitizeName(string name) => name.Replace(' ', '_');

    /// <summary>
    /// Six significant digits with a '.' decimal separator whatever the thread culture. For
    /// example, 1234567.0 is written as "1.23457E+06".
    /// </summary>
    private static string F(double value) => value.ToString("G6", CultureInfo.InvariantCulture);

    /// <summary>
    /// Each keyword block is its name line, one value line ending " /", then a blank line.
    /// </summary>
    private static void AppendKeyword(StringBuilder sb, string keyword, string[] values)
    {
        sb.AppendLine(keyword);
        sb.AppendLine("  " + string.Join("  ", values) + " /");
        sb.AppendLine();
    }
}
