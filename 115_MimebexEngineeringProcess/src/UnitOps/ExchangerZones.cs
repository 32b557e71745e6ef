using Mimebex.Engineering.Thermodynamics.Flash;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Process.UnitOps;

/// <summary>
/// The temperature-approach profile of a two-stream counter-current exchanger. Stations are
/// spaced evenly through the duty and refined where either stream changes phase band, up to a
/// station cap.
/// </summary>
internal static class ExchangerZones
{
  /// <summary>Minimum zone count for an exchanger profile.</summary>
  internal const int MinimumZones = 10;

  /// <summary>Default upper bound on the number of stations.</summary>
  private const int DefaultStationCap = 41;

  internal const double CrossTolerance = 0.001;

  /// <summary>
  /// The log-mean approach difference, or <see langword="null"/> when either terminal approach
  /// is not positive.
  /// </summary>
  internal static double? CounterCurrentLmtd(
    double hotInlet, double coldOutlet, double hotOutlet, double coldInlet)
  {
    double inlet = hotInlet - coldOutlet;
    double outlet = hotOutlet - coldInlet;
    // The negated comparisons also reject NaN.
    if (!(inlet > 0.0) || !(outlet > 0.0))
      return null;
    // Near-equal terminal approaches make the log ratio 0/0, so the arithmetic mean (the limit of
    // the formula) is used. The tolerance is relative, with a floor of 1.0.
    if (Math.Abs(inlet - outlet) <= 1e-9 * Math.Max(1.0, Math.Abs(inlet)))
      return 0.5 * (inlet + outlet);
    // For example, approaches of 30 and 10 give 20 / ln 3 ≈ 18.2.
    return (inlet - outlet) / Math.Log(inlet / outlet);
  }

  private enum PhaseBand
  {
    Vapour,
    Liquid,
    TwoPhase,
  }

  internal static Profile Analyse(
    string unit,
    MaterialStream hotIn, MaterialStream coldIn,
    MaterialStream hotOut, MaterialStream coldOut,
    UnitContext context, int zones)
  {
    if (zones < 1)
      throw new ArgumentOutOfRangeException(nameof(zones), zones, "zones must be at least 1.");

    double hotInletApproach = hotIn.Temperature - coldOut.Temperature;
    double hotOutletApproach = hotOut.Temperature - coldIn.Temperature;
    // Duty is taken from the hot side and is positive when the hot stream loses enthalpy.
    double duty = hotIn.TotalMolarFlow * (hotIn.Enthalpy - hotOut.Enthalpy);
    double? lmtd = CounterCurrentLmtd(
      hotIn.Temperature, coldOut.Temperature, hotOut.Temperature, coldIn.Temperature);

    // With no heat flow every point is the same state pair. Use the two
    // energy-balance approaches; adding another flash adds no information.
    if (Math.Abs(duty) <=
      1e-8 * Math.Max(1.0, Math.Abs(hotIn.TotalMolarFlow * hotIn.Enthalpy)))
    {
      double adiabatic = Math.Min(hotInletApproach, hotOutletApproach);
      return new Profile(
        hotInletApproach, hotOutletApproach, adiabatic, false, 0,
        lmtd, 0.0);
    }

    // The zone flashes share only the caller's cancellation.
    var zoneContext = new UnitContext
    {
      Cancellation = context.Cancellation,
    };
    var stations = new List<Station>(zones + 1);
    // There are zones + 1 stations at fractions i / zones. Only the two end stations reuse the
    // known stream states instead of flashing.
    for (int i = 0; i <= zones; i++)
      stations.Add(At(unit, hotIn, coldIn, hotOut, coldOut,
        i / (double)zones, zoneContext, i == 0 || i == zones));

    // The cap never falls below the initial station count. The guard allows at most 8 refinement
    // passes.
    int cap = Math.Max(DefaultStationCap, zones + 1);
    int guard = 0;
    while (stations.Count < cap && guard++ < 8)
    {
      bool inserted = false;
      for (int i = 0; i < stations.Count - 1; i++)
      {
        // Only intervals whose ends differ in either stream's band are bisected.
        if (stations[i].HotBand == stations[i + 1].HotBand &&
          stations[i].ColdBand == stations[i + 1].ColdBand)
          continue;
        double middle = 0.5 * (stations[i].Fraction + stations[i + 1].Fraction);
        stations.Insert(i + 1, At(
          unit, hotIn, coldIn, hotOut, coldOut, middle, zoneContext, false));
        inserted = true;
        // This skips the new midpoint, so each interval is split at most once per pass.
        i++;
        if (stations.Count >= cap)
          break;
      }
      if (!inserted)
        break;
    }

    double minimum = double.PositiveInfinity;
    bool phaseChange = false;
    for (int i = 0; i < stations.Count; i++)
    {
      minimum = Math.Min(minimum, stations[i].Approach);
      if (i > 0 && (stations[i].HotBand != stations[i - 1].HotBand ||
        stations[i].ColdBand != stations[i - 1].ColdBand))
        phaseChange = true;
    }

    return new Profile(
      hotInletApproach, hotOutletApproach, minimum,
      phaseChange, stations.Count - 1, lmtd, Integrate(stations, duty));
  }

  /// <summary>
  /// The reciprocal-LMTD integral. <see langword="null"/> when a zone has no positive
  /// approach at either end or the sum is not finite.
  /// </summary>
  private static double? Integrate(List<Station> stations, double duty)
  {
    // With fewer than two stations or no duty, the conductance is reported as zero rather than
    // null.
    if (stations.Count < 2 || duty == 0.0)
      return 0.0;

    double sum = 0.0;
    for (int i = 0; i < stations.Count - 1; i++)
    {
      double width = stations[i + 1].Fraction - stations[i].Fraction;
      // Zero-width intervals add nothing and would otherwise divide zero by the zone LMTD.
      if (!(width > 0.0))
        continue;
      double? zoneLmtd = ZoneLmtd(stations[i].Approach, stations[i + 1].Approach);
      if (zoneLmtd is not { } lmtdValue)
        return null;

      // Each zone adds Q·Δf / LMTD. For example, 1000 W over a width of 0.1 with a zone LMTD of 20
      // adds 5.
      var partialUaWatts = duty * width / lmtdValue;
      if (!double.IsFinite(partialUaWatts))
        return null;
      sum += partialUaWatts;
    }
    return double.IsFinite(sum) ? sum : null;
  }

  /// <summary>
  /// Zeros for the cold temperatures make the terminal differences equal the two approaches.
  /// </summary>
  private static double? ZoneLmtd(
    double approachAtHotInletEnd, double approachAtHotOutletEnd) =>
    CounterCurrentLmtd(approachAtHotInletEnd, 0, approachAtHotOutletEnd, 0);

  private static Station At(
    string unit,
    MaterialStream hotIn, MaterialStream coldIn,
    MaterialStream hotOut, MaterialStream coldOut,
    double fraction, UnitContext context, bool knownEnds)
  {
    double hotTemperature, coldTemperature;
    PhaseBand hotBand, coldBand;

    // The comparison is exact because the end fractions come from i / zones with i = 0 or i =
    // zones. At fraction 0 the hot inlet faces the cold outlet.
    if (knownEnds && fraction == 0.0)
    {
      hotTemperature = hotIn.Temperature;
      coldTemperature = coldOut.Temperature;
      hotBand = Band(hotIn.Equilibrium);
      coldBand = Band(coldOut.Equilibrium);
    }
    else if (knownEnds && fraction == 1.0)
    {
      hotTemperature = hotOut.Temperature;
      coldTemperature = coldIn.Temperature;
      hotBand = Band(hotOut.Equilibrium);
      coldBand = Band(coldIn.Equilibrium);
    }
    else
    {
      // Enthalpy and pressure are linear in duty fraction. The cold side runs from its outlet at 0
      // to its inlet at 1, matching counter-current flow.
      double hotEnthalpy =
        hotIn.Enthalpy + fraction * (hotOut.Enthalpy - hotIn.Enthalpy);
      double coldEnthalpy =
        coldOut.Enthalpy + fraction * (coldIn.Enthalpy - coldOut.Enthalpy);
      double hotPressure =
        hotIn.Pressure + fraction * (hotOut.Pressure - hotIn.Pressure);
      double coldPressure =
        coldOut.Pressure + fraction * (coldIn.Pressure - coldOut.Pressure);

      // Each flash uses the inlet's mole fractions, so composition is held fixed along the
      // exchanger.
      PhaseEquilibrium hot = Flash(
        unit, "hot", hotIn, hotPressure, hotEnthalpy, context);
      PhaseEquilibrium cold = Flash(
        unit, "cold", coldIn, coldPressure, coldEnthalpy, context);
      hotTemperature = hot.T;
      coldTemperature = cold.T;
      hotBand = Band(hot);
      coldBand = Band(cold);
    }

    return new Station(fraction, hotTemperature - coldTemperature, hotBand, coldBand);
  }

  private static PhaseEquilibrium Flash(
    string unit, string port, MaterialStream inlet, double pressure,
    double enthalpy, UnitContext context) => UnitFlash.Once(
      unit, port, inlet.Package, new FlashSpec.PH(pressure, enthalpy), UnitFeeds.Fractions(inlet),
      context);

  private static PhaseBand Band(PhaseEquilibrium equilibrium)
  {
    if (SinglePhase.IsVapour(equilibrium))
      return PhaseBand.Vapour;
    if (SinglePhase.IsLiquid(equilibrium))
      return PhaseBand.Liquid;
    // Anything that is neither single-phase vapour nor single-phase liquid counts as two-phase.
    return PhaseBand.TwoPhase;
  }

  /// <summary>
  /// One station of the zone profile: its fraction of the way through the duty,
  /// the hot-minus-cold approach there, and each stream's envelope band.
  /// </summary>
  private readonly record struct Station(
    double Fraction, double Approach,
    PhaseBand HotBand, PhaseBand ColdBand);

  internal readonly record struct Profile(
    double HotInletApproach, double HotOutletApproach,
    double MinimumApproach,
    bool PhaseChange, int Zones, double? Lmtd, double? IntegratedUa);
}
