/*
 * Immutable result of DisplacementDesign.ByPope1980, carrying the front and oil-bank saturations,
 * their breakthrough times in pore volumes, and the retention inputs that produced them.
 */
namespace Mimebex.Engineering.EoR.Polymer;

public sealed class PolymerFloodConstruction
{
    public PolymerFloodConstruction(
        double polymerFrontSaturation,
        double oilBankSaturation,
        double polymerFrontPoreVolumes,
        double oilBankPoreVolumes,
        double adsorptionDelayPoreVolumes,
        double inaccessiblePoreVolume)
    {
        PolymerFrontSaturation = polymerFrontSaturation;
        OilBankSaturation = oilBankSaturation;
        PolymerFrontPoreVolumes = polymerFrontPoreVolumes;
        OilBankPoreVolumes = oilBankPoreVolumes;
        AdsorptionDelayPoreVolumes = adsorptionDelayPoreVolumes;
        InaccessiblePoreVolume = inaccessiblePoreVolume;
    }

    public double PolymerFrontSaturation { get; }

    public double OilBankSaturation { get; }

    public double PolymerFrontPoreVolumes { get; }

    /// <summary>
    /// ByPope1980 caps this at PolymerFrontPoreVolumes, in which case it also sets
    /// OilBankSaturation equal to PolymerFrontSaturation.
    /// </summary>
    public double OilBankPoreVolumes { get; }

    public double AdsorptionDelayPoreVolumes { get; }

    public double InaccessiblePoreVolume { get; }
}
