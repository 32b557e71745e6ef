using Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.Engineering.Thermodynamics.Eos.Alpha;
using Mimebex.Engineering.Thermodynamics.Eos.VolumeTranslation;
using Mimebex.Engineering.Thermodynamics.Mixing;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos.Builders;

/// <summary>
/// Resolves the strategy names a cubic model reports (<see cref="CubicEquation.Name"/>,
/// <see cref="IAlphaFunction.Name"/>, <see cref="IMixingRule.Name"/>,
/// <see cref="IVolumeTranslation.Name"/>) back to the strategies. Names match ordinally.
/// </summary>
internal static class StrategyCatalog
{
    public static CubicEquation Equation(string name) => name switch
    {
        _ when name == CubicEquation.PengRobinson.Name => CubicEquation.PengRobinson,
        _ when name == CubicEquation.SRK.Name => CubicEquation.SRK,
        _ when name == CubicEquation.VanDerWaals.Name => CubicEquation.VanDerWaals,
        _ => throw Unknown("equation", name),
    };

    public static IAlphaFunction Alpha(string name) => name switch
    {
        "Peng-Robinson" => new PengRobinsonAlpha(),
        "Graboski-Daubert" => new GraboskiDaubertAlpha(),
        "Soave" => new SoaveAlpha(),
        _ => throw Unknown("alpha function", name),
    };

    /// <summary>
    /// Only the van der Waals rule is built from its name alone; the gᴱ rules need activity
    /// parameters for their components, which a name does not carry.
    /// </summary>
    public static IMixingRule Mixing(string name) => name switch
    {
        "Van der Waals" => new VanDerWaalsMixing(),
        HuronVidalMixing.CanonicalName or Mhv1Mixing.CanonicalName or Mhv2Mixing.CanonicalName
            or WongSandlerMixing.CanonicalName => throw new ArgumentException(
                $"The {name} mixing rule needs activity parameters for its components and cannot be built from its name.",
                nameof(name)),
        _ => throw Unknown("mixing rule", name),
    };

    /// <summary>The named translations other than "Explicit", which needs its shifts.</summary>
    public static IVolumeTranslation VolumeTranslation(string name) => name switch
    {
        PenelouxTranslation.CanonicalName => new PenelouxTranslation(),
        _ => throw Unknown("volume translation", name),
    };

    private static ArgumentException Unknown(string kind, string name) =>
        new($"Unknown {kind} '{name}'.", nameof(name));
}
