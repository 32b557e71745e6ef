namespace Mimebex.Engineering.EoR.Chemical;

/// <summary>
/// The alkali passed to AlkalineAssist.FromAcidNumber when composing a slug. Sodium hydroxide is
/// the default.
/// </summary>
public enum AlkaliType
{
    SodiumHydroxide = 0,
    SodiumCarbonate = 1
}
