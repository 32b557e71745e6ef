using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.Thermodynamics.Eos;
using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Experiments;

/// <summary>
/// Constant composition expansion at fixed temperature T over a pressure schedule —
/// the EoS side of a CCE lab test: the relative volume V/Vsat(T) at every pressure,
/// computed from a two-phase flash per step, anchored to the bubble-point molar volume.
/// </summary>
public class CCE
{
    private readonly CubicEoS _eos;
    private readonly Mixture _feed;

    public CCE(CubicEoS eos, Mixture feed)
    {
        _eos = eos;
        _feed = feed;
    }

    /// <summary>
    /// Throws on an invalid temperature or on a schedule that is not strictly descending. Relative
    /// volumes are divided by the bubble-point molar volume at T. When that pressure is non-finite
    /// or not positive, the anchor is NaN and so is every relative volume.
    /// </summary>
    public CceResult Calculate(double T, double[] pressures)
    {
        EosBounds.Temperature.Validate(T, nameof(T));
        ExperimentSchedule.RequireStrictlyDescending(pressures);

        var saturation = new Saturation(_eos, _feed);
        SaturationResult sat = saturation.BubbleP(T);
        double Psat = sat.P;
        double vSat = double.IsFinite(Psat) && Psat > 0
            ? _eos.MolarVolume(T, Psat, _feed)[0]
            : double.NaN;

        int count = pressures.Length;
        var relVol = new double[count];
        var liqFrac = new double[count];
        var vaporMoleFrac = new double[count];
        var isTwoPhase = new bool[count];

        // One flash calculator is reused for every pressure step.
        var flash = new FlashCalculator(_eos, _feed, FlashOptions.TwoPhase);
        for (int i = 0; i < count; i++)
        {
            double p = pressures[i];
            PhaseEquilibrium eq = flash.Calculate(new FlashSpec.TP(T, p));

            if (eq.IsTwoPhase)
            {
                double vL = eq.Liquid.MolarVolume;
                double vV = eq.Vapor.MolarVolume;
                // Mole-weighted molar volume per mole of feed. Example: V = 0.2, vL = 1e-4 and vV
                // = 1e-3 m³/mol give vTotal = 2.8e-4 and a liquid volume fraction of 0.8e-4/2.8e-4
                // ≈ 0.29.
                double vTotal = (1 - eq.V) * vL + eq.V * vV;
                relVol[i] = vTotal / vSat;
                liqFrac[i] = (1 - eq.V) * vL / vTotal;
                vaporMoleFrac[i] = eq.V;
                isTwoPhase[i] = true;
            }
            else
            {
                // A single-phase state counts fully as liquid or fully as vapor, and only IsLiquid
                // decides which.
                double vSingle = eq.IsLiquid ? eq.Liquid.MolarVolume : eq.Vapor.MolarVolume;
                relVol[i] = vSingle / vSat;
                liqFrac[i] = eq.IsLiquid ? 1.0 : 0.0;
                vaporMoleFrac[i] = eq.IsLiquid ? 0.0 : 1.0;
                isTwoPhase[i] = false;
            }
        }

        // SaturationConverged is the anchor flag that IsAnchorTrustworthy reads.
        return new CceResult(T, pressures, relVol, liqFrac, vaporMoleFrac, isTwoPhase, Psat, sat.Converged);
    }
}

/// <summary>
/// Result of a CCE (constant composition expansion) test.
/// </summary>
/// <param name="T">Temperature (K)</param>
/// <param name="Pressures">Schedule pressures (descending)</param>
/// <param name="RelativeVolumes">V/V_sat(T) at each pressure</param>
/// <param name="LiquidVolumeFraction">Liquid volume fraction of the total cell volume</param>
/// <param name="VaporMoleFraction">Vapor mole fraction V</param>
/// <param name="IsTwoPhase">True where the state is two-phase</param>
/// <param name="SaturationPressure">Bubble-point pressure (Pa)</param>
/// <param name="SaturationConverged">Whether saturation (hence the V_sat(T) anchor) converged</param>
public readonly record struct CceResult(
    double T,
    double[] Pressures,
    double[] RelativeVolumes,
    double[] LiquidVolumeFraction,
    double[] VaporMoleFraction,
    bool[] IsTwoPhase,
    double SaturationPressure,
    bool SaturationConverged = true)
{
    /// <summary>
    /// Whether every reported value is anchored to a converged saturation state. False tells a
    /// consumer to discard the table rather than publish V/V_sat(T) against an invalid anchor.
    /// </summary>
    public bool IsAnchorTrustworthy => SaturationConverged && double.IsFinite(SaturationPressure);
}
