/*
 * Holds the fixed thermal-conductivity reference points that validation tests compare against.
 * There are six single-component reference rows, each with its own tolerance, and seven NeqSim
 * mixture rows built through one helper that sets a shared source, path and tolerance. Each point
 * gives a composition, a state in K and Pa, an expected value in W/(m·K) and a relative tolerance
 * as a fraction of that value. A tolerance of 0.10 on 0.034214 therefore allows ±0.0034214. Points
 * gathers all thirteen for data-driven tests, and the named fields stay public for tests aimed at
 * one state.
 */
using System.Collections.Generic;

namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>
/// An external conductivity reference, from either NIST REFPROP (via the NIST Chemistry WebBook)
/// or NeqSim's PFCT conductivity method.
/// </summary>
public sealed record ConductivityOraclePoint(
   string   Id,
   string   Source,
   string   SourceVersion,
   string   Path,
   string[] ComponentNames,
   double[] Z,
   double   T,      // K
   double   P,      // Pa
   double   Conductivity,        // W/(m·K)
   double   RelativeTolerance,   // of the value
   string   Notes);

/// <summary>
/// Pinned transport-property oracle values.
/// </summary>
/// <remarks>
/// <para>
/// <b>NIST REFPROP</b> rows are REFPROP values read off the NIST Chemistry WebBook fluid pages
/// (<c>webbook.nist.gov/cgi/fluid.cgi?ID=…</c>). The values are reference constants, not source.
/// </para>
/// <para>
/// <b>NeqSim PFCT</b> rows are what NeqSim's <c>PFCTConductivityMethodMod86</c> computes with
/// Python neqsim 3.24.0, classic mixing, SRK and a TP flash. The two-phase methane/n-butane rows
/// are evaluated on the flashed phase compositions, not re-flashed.
/// </para>
/// </remarks>
public static class ConductivityOracleTables
{
   /// <summary>
   /// These are relative tolerances as fractions of the reference value. The reference rows below
   /// write their tolerance as a literal and do not reference these constants, so editing a
   /// constant here leaves those rows' tolerances unchanged.
   /// </summary>
   public const double MethaneGasTolerance       = 0.10;
   public const double MethaneLiquidTolerance    = 0.15;
   public const double PropaneGasTolerance       = 0.25;
   public const double CarbonDioxideGasTolerance = 0.15;
   public const double LiquidAlkaneTolerance     = 0.15;
   /// <summary>
   /// Mixture applies this to every row it builds, so changing it moves all seven NeqSim rows at
   /// once.
   /// </summary>
   public const double NeqSimMixtureTolerance    = 0.10;

   /// <summary>
   /// These provenance strings are shared by every mixture row; they are descriptive text only and
   /// feed no calculation here.
   /// </summary>
   private const string NeqSimSource       = "neqsim PFCTConductivityMethodMod86 (Python neqsim 3.24.0, classic mixing, SRK, TP flash)";
   private const string NeqSimVersion      = "equinor/neqsim v3.24.0 @ 9b1366b6d3f3a8f1b170fbd0c623692fa5252a1a (captured 2026-10-18)";
   private const string NeqSimPath         = "src/main/java/neqsim/physicalproperties/methods/commonphasephysicalproperties/conductivity/PFCTConductivityMethodMod86.java";
   /// <summary>
   /// Lets each mixture row state only its id, composition, state, value and notes, and fills in
   /// the shared source strings, path and NeqSimMixtureTolerance here. names and z go straight into
   /// the record, so each caller must give them the same length and matching order.
   /// </summary>
   private static ConductivityOraclePoint Mixture(string id, string[] names, double[] z,
      double temperature, double pressure, double conductivity, string notes)
      => new(
          Id: id, Source: NeqSimSource, SourceVersion: NeqSimVersion, Path: NeqSimPath,
          ComponentNames: names, Z: z, T: temperature, P: pressure, Conductivity: conductivity,
          RelativeTolerance: NeqSimMixtureTolerance, Notes: notes);

   /// <summary>
   /// Gas at 1 bar (100 000 Pa); its 10% band runs from 0.0307926 to 0.0376354 W/(m·K).
   /// </summary>
   public static readonly ConductivityOraclePoint Nist_Methane_300K_1bar = new(
      Id: "Nist_Methane_300K_1bar", Source: "NIST Chemistry WebBook fluid page, methane (REFPROP)",
      SourceVersion: "webbook.nist.gov/cgi/fluid.cgi?ID=C74828 (fetched 2026-10-18)", Path: null,
      ComponentNames: ["methane"], Z: [1.0], T: 300.0, P: 100_000.0,
      Conductivity: 0.034214, RelativeTolerance: 0.10,
      Notes: "Vapour. 0.034214 W/(m·K). NeqSim's older PFCTAccuracyTest cited 0.0348; "
           + "this row is the webbook value."
   );

   /// <summary>
   /// Same temperature as the 1 bar row at fifty times the pressure, so the pair covers the rise
   /// from 0.034214 to 0.038144 W/(m·K) with pressure.
   /// </summary>
   public static readonly ConductivityOraclePoint Nist_Methane_300K_50bar = new(
      Id: "Nist_Methane_300K_50bar", Source: "NIST Chemistry WebBook fluid page, methane (REFPROP)",
      SourceVersion: "webbook.nist.gov/cgi/fluid.cgi?ID=C74828 (fetched 2026-10-18)", Path: null,
      ComponentNames: ["methane"], Z: [1.0], T: 300.0, P: 5_000_000.0,
      Conductivity: 0.038144, RelativeTolerance: 0.10,
      Notes: "Single phase above Tc. 0.038144 W/(m·K) at 50 bar."
   );

   /// <summary>
   /// The only liquid methane row, so it takes the wider 15% bar, which is about ±0.02594 W/(m·K)
   /// on 0.17295.
   /// </summary>
   public static readonly ConductivityOraclePoint Nist_Methane_120K_10bar = new(
      Id: "Nist_Methane_120K_10bar", Source: "NIST Chemistry WebBook fluid page, methane (REFPROP)",
      SourceVersion: "webbook.nist.gov/cgi/fluid.cgi?ID=C74828 (fetched 2026-10-18)", Path: null,
      ComponentNames: ["methane"], Z: [1.0], T: 120.0, P: 1_000_000.0,
      Conductivity: 0.17295, RelativeTolerance: 0.15,
      Notes: "Liquid. 0.17295 W/(m·K). NeqSim's older test cited 0.1857; the webbook value is 0.17295."
   );

   /// <summary>
   /// Widest band in the table at 25%; accepted values run from about 0.01388 to 0.02314 W/(m·K).
   /// </summary>
   public static readonly ConductivityOraclePoint Nist_Propane_300K_1bar = new(
      Id: "Nist_Propane_300K_1bar", Source: "NIST Chemistry WebBook fluid page, propane (REFPROP)",
      SourceVersion: "webbook.nist.gov/cgi/fluid.cgi?ID=C74986 (fetched 2026-10-18)", Path: null,
      ComponentNames: ["propane"], Z: [1.0], T: 300.0, P: 100_000.0,
      Conductivity: 0.018513, RelativeTolerance: 0.25,
      Notes: "Vapour. 0.018513 W/(m·K). Corresponding states overpredicts this gas; the bar is 25%."
   );

   /// <summary>
   /// Carbon dioxide vapour at 1 bar, held to the same 15% as CarbonDioxideGasTolerance.
   /// </summary>
   public static readonly ConductivityOraclePoint Nist_CO2_300K_1bar = new(
      Id: "Nist_CO2_300K_1bar", Source: "NIST Chemistry WebBook fluid page, carbon dioxide (REFPROP)",
      SourceVersion: "webbook.nist.gov/cgi/fluid.cgi?ID=C124389 (fetched 2026-10-18)", Path: null,
      ComponentNames: ["carbon dioxide"], Z: [1.0], T: 300.0, P: 100_000.0,
      Conductivity: 0.016774, RelativeTolerance: 0.15,
      Notes: "Vapour. 0.016774 W/(m·K)."
   );

   /// <summary>
   /// The heaviest pure component in the table, liquid at 10 bar, held to the 15% liquid-alkane
   /// bar.
   /// </summary>
   public static readonly ConductivityOraclePoint Nist_nDecane_300K_10bar = new(
      Id: "Nist_nDecane_300K_10bar", Source: "NIST Chemistry WebBook fluid page, n-decane (REFPROP)",
      SourceVersion: "webbook.nist.gov/cgi/fluid.cgi?ID=C124185 (fetched 2026-10-18)", Path: null,
      ComponentNames: ["n-decane"], Z: [1.0], T: 300.0, P: 1_000_000.0,
      Conductivity: 0.12938, RelativeTolerance: 0.15,
      Notes: "Liquid. 0.12938 W/(m·K). The 15% liquid-alkane bar is tight against NeqSim's own PFCT "
           + "on this state."
   );

   /// <summary>
   /// Mixture rows take their value from NeqSim rather than a reference fluid page, all at 10%; for
   /// this row that is about ±0.0037935 W/(m·K).
   /// </summary>
   public static readonly ConductivityOraclePoint NeqSim_C1C2C3_300K_50bar = Mixture(
      id: "NeqSim_C1C2C3_300K_50bar",
      names: ["methane", "ethane", "propane"], z: [0.85, 0.10, 0.05],
      temperature: 300.0, pressure: 5_000_000.0, conductivity: 0.037935272028,
      notes: "Single-phase gas. Phase composition is the feed.");

   /// <summary>
   /// Same feed as the 300 K, 50 bar row at a higher temperature and lower pressure, giving a
   /// second state for one composition.
   /// </summary>
   public static readonly ConductivityOraclePoint NeqSim_C1C2C3_350K_20bar = Mixture(
      id: "NeqSim_C1C2C3_350K_20bar",
      names: ["methane", "ethane", "propane"], z: [0.85, 0.10, 0.05],
      temperature: 350.0, pressure: 2_000_000.0, conductivity: 0.041058452642,
      notes: "Single-phase gas. Phase composition is the feed.");

   /// <summary>
   /// Binary gas at the same state as the ternary 300 K, 50 bar row, so the two differ only in
   /// composition.
   /// </summary>
   public static readonly ConductivityOraclePoint NeqSim_C1C2_300K_50bar = Mixture(
      id: "NeqSim_C1C2_300K_50bar",
      names: ["methane", "ethane"], z: [0.90, 0.10],
      temperature: 300.0, pressure: 5_000_000.0, conductivity: 0.039034207388,
      notes: "Single-phase gas. Phase composition is the feed.");

   /// <summary>
   /// Six-component gas whose mole fractions sum to 1.00 and follow the order of names, including
   /// nitrogen and carbon dioxide.
   /// </summary>
   public static readonly ConductivityOraclePoint NeqSim_NaturalGas_300K_10bar = Mixture(
      id: "NeqSim_NaturalGas_300K_10bar",
      names: ["methane", "ethane", "propane", "n-butane", "nitrogen", "carbon dioxide"],
      z: [0.85, 0.07, 0.03, 0.01, 0.03, 0.01],
      temperature: 300.0, pressure: 1_000_000.0, conductivity: 0.033368468541,
      notes: "Single-phase gas. Phase composition is the feed.");

   /// <summary>
   /// Equimolar liquid pair at the same state as Nist_nDecane_300K_10bar, placing pure and mixed
   /// n-decane side by side.
   /// </summary>
   public static readonly ConductivityOraclePoint NeqSim_nC6nC10_300K_10bar = Mixture(
      id: "NeqSim_nC6nC10_300K_10bar",
      names: ["n-hexane", "n-decane"], z: [0.5, 0.5],
      temperature: 300.0, pressure: 1_000_000.0, conductivity: 0.11303144297,
      notes: "Single-phase liquid. Phase composition is the feed.");

   /// <summary>
   /// This row and the next are the two phases of one flash at 300 K and 20 bar. Each z sums to 1
   /// and is that phase's own composition.
   /// </summary>
   public static readonly ConductivityOraclePoint NeqSim_C1nC4_Gas_300K_20bar = Mixture(
      id: "NeqSim_C1nC4_Gas_300K_20bar",
      names: ["methane", "n-butane"], z: [0.83562494, 0.16437506],
      temperature: 300.0, pressure: 2_000_000.0, conductivity: 0.032654729854,
      notes: "Gas from a two-phase methane/n-butane flash. Evaluated on this composition, not re-flashed.");

   /// <summary>
   /// Oil side of the same flash; its conductivity is nearly three times the gas side's (0.0953
   /// against 0.0327 W/(m·K)).
   /// </summary>
   public static readonly ConductivityOraclePoint NeqSim_C1nC4_Oil_300K_20bar = Mixture(
      id: "NeqSim_C1nC4_Oil_300K_20bar",
      names: ["methane", "n-butane"], z: [0.09542083, 0.90457917],
      temperature: 300.0, pressure: 2_000_000.0, conductivity: 0.095344639416,
      notes: "Oil from a two-phase methane/n-butane flash. Evaluated on this composition, not re-flashed.");

   /// <summary>
   /// Static initializers run in textual order, so this list must stay below every field it names;
   /// placed above them, it would capture nulls. It holds the six reference rows first, then the
   /// seven NeqSim rows.
   /// </summary>
   public static IReadOnlyList<ConductivityOraclePoint> Points { get; } =
   [
      Nist_Methane_300K_1bar, Nist_Methane_300K_50bar, Nist_Methane_120K_10bar,
      Nist_Propane_300K_1bar, Nist_CO2_300K_1bar, Nist_nDecane_300K_10bar,

      NeqSim_C1C2C3_300K_50bar, NeqSim_C1C2C3_350K_20bar, NeqSim_C1C2_300K_50bar,
      NeqSim_NaturalGas_300K_10bar, NeqSim_nC6nC10_300K_10bar,
      NeqSim_C1nC4_Gas_300K_20bar, NeqSim_C1nC4_Oil_300K_20bar,
   ];
}
