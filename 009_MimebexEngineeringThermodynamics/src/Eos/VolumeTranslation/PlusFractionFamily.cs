namespace Mimebex.Engineering.Thermodynamics.Eos.VolumeTranslation;

/// <summary>The hydrocarbon family whose shift correlation a plus fraction takes.</summary>
public enum PlusFractionFamily
{
    Paraffins,
    Naphthenes,
    Aromatics,
}
