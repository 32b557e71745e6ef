namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// The alkali passed to AlkalineAssist.FromAcidNumber when composing a slug. Sodium hydroxide is
/// the default.
/// The alkali injected in an alkaline or ASP (alkali–surfactant–polymer) flood — NaOH or
/// Na2CO3. Part of the alkali reacts with the crude's acid number, making a surfactant in situ;
/// the type fixes the equivalent weight used in that mass balance.
/// </summary>
public enum AlkaliType
{
    /// <summary>Sodium hydroxide, NaOH — equivalent weight 40 g/eq (one OH<sup>−</sup> per
    /// formula unit).</summary>
    SodiumHydroxide = 0,

    /// <summary>Sodium carbonate, Na2CO3 — equivalent weight 53 g/eq (106 g/mol, two
    /// equivalents per mole).</summary>
    SodiumCarbonate = 1
}
