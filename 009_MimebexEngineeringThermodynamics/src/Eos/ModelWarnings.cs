using Mimebex.Engineering.Thermodynamics.Eos.VolumeTranslation;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos;

/// <summary>
/// Warnings a cubic model carries for its equation and volume translation, reported with the
/// model and written into its exports.
/// </summary>
internal static class ModelWarnings
{
    public static IReadOnlyList<string> For(CubicEoS eos) =>
        For(eos.Equation.Name, eos.VolumeTranslation?.Name);

    public static IReadOnlyList<string> For(string equation, string? volumeTranslation)
    {
        var warnings = new List<string>();
        if (equation == CubicEquation.VanDerWaals.Name)
            warnings.Add("The van der Waals equation gives poor liquid densities and vapour pressures; it is not fit for PVT work.");
        // The Peneloux correlation was fitted on SRK; on any other equation its shifts are an extrapolation.
        if (volumeTranslation == PenelouxTranslation.CanonicalName && equation != CubicEquation.SRK.Name)
            warnings.Add($"The Peneloux volume shift was fitted for Soave-Redlich-Kwong; with {equation} it is an extrapolation.");
        return warnings;
    }
}
