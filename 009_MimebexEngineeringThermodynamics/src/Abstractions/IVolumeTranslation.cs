namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>
/// A volume translation (volume shift) applied to the molar volumes of a cubic equation of state.
/// </summary>
public interface IVolumeTranslation
{
    string Name { get; }

    /// <summary>The mixture shift c_m = Σ zᵢ cᵢ, in m³/mol, subtracted from the EoS volume.</summary>
    double MixtureCorrection(double[] z, double[] Tc, double[] Pc, double[] omega);
}
