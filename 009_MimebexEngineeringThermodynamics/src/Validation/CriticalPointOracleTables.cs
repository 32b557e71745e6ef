/*
 * Holds critical points of binary mixtures, computed by an outside equation-of-state package, for
 * parity tests of the Mimebex critical-point and flash code. Each row pairs an EoS label,
 * component names, mole fractions in the same order and an optional single interaction parameter
 * with the expected Tc in K, Pc in Pa and Vc in m³/mol. The record stores no tolerance, so the
 * comparison bar comes from whichever test reads it.
 */
namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>
/// An externally computed critical point, for a Mimebex flash/critical-point parity test.
/// </summary>
/// <param name="Eos">EoS name exactly as the external source states it.</param>
/// <param name="Kij">Binary interaction parameter, or <c>null</c> for all-zero.</param>
public sealed record CriticalPointOraclePoint(
   string   Source,
   string   SourceVersion,
   string   Eos,
   string[] ComponentNames,
   double[] Z,
   double?  Kij,
   double   Tc,    // K
   double   Pc,    // Pa
   double   Vc,    // m³/mol
   string   Notes);

/// <summary>
/// Pinned oracle critical points, from Clapeyron.jl v0.6.29 (<c>crit_mix</c>), computed
/// independently of the Mimebex .NET implementation.
/// </summary>
public static class CriticalPointOracleTables
{
   /// <summary>
   /// All rows share the same Source and SourceVersion text; they differ only in Eos, components,
   /// Z, Kij, notes and the three critical values.
   /// </summary>
   public static readonly CriticalPointOraclePoint MethanePropane_70_30 = new(
      Source: "Clapeyron.jl crit_mix", SourceVersion: "Clapeyron v0.6.29 (crit_mix), 2026-08-29",
      Eos: "Peng-Robinson",
      ComponentNames: ["methane", "propane"],
      Z: [0.7, 0.3],
      Kij: null,
      Tc: 283.09387274868027,
      Pc: 9934793.867603151,
      Vc: 0.00010361032536621972,
      Notes: "Mimebex component constants passed to Clapeyron via userlocations.");

   public static readonly CriticalPointOraclePoint EthanePentane_50_50 = new(
      Source: "Clapeyron.jl crit_mix", SourceVersion: "Clapeyron v0.6.29 (crit_mix), 2026-08-29",
      Eos: "Peng-Robinson",
      ComponentNames: ["ethane", "n-pentane"],
      Z: [0.5, 0.5],
      Kij: null,
      Tc: 422.1081410964637,
      Pc: 5885334.619845393,
      Vc: 0.00023356561035594065,
      Notes: "Mimebex component constants passed to Clapeyron via userlocations.");

   /// <summary>
   /// The only row with a nonzero Kij, so reproducing it needs 0.09 applied to the methane–carbon
   /// dioxide pair.
   /// </summary>
   public static readonly CriticalPointOraclePoint MethaneCo2_50_50_Kij009 = new(
      Source: "Clapeyron.jl crit_mix", SourceVersion: "Clapeyron v0.6.29 (crit_mix), 2026-08-29",
      Eos: "Peng-Robinson",
      ComponentNames: ["methane", "carbon dioxide"],
      Z: [0.5, 0.5],
      Kij: 0.09,
      Tc: 253.54128400540918,
      Pc: 8600503.990577515,
      Vc: 7.880000677750737e-05,
      Notes: "Mimebex component constants passed to Clapeyron via userlocations.");

   /// <summary>
   /// Same methane fraction as the methane/propane row but with a heavier partner; its Pc of about
   /// 152 bar is the highest in the table.
   /// </summary>
   public static readonly CriticalPointOraclePoint MethanePentane_70_30 = new(
      Source: "Clapeyron.jl crit_mix", SourceVersion: "Clapeyron v0.6.29 (crit_mix), 2026-08-29",
      Eos: "Peng-Robinson",
      ComponentNames: ["methane", "n-pentane"],
      Z: [0.7, 0.3],
      Kij: null,
      Tc: 367.8317165097876,
      Pc: 15217207.190627638,
      Vc: 0.00012483851455525287,
      Notes: "Mimebex component constants passed to Clapeyron via userlocations.");

   /// <summary>
   /// Same components and Z as EthanePentane_50_50 under SRK instead of Peng-Robinson, so the pair
   /// isolates the EoS: Tc moves from about 422.11 K to 423.60 K.
   /// </summary>
   public static readonly CriticalPointOraclePoint EthanePentane_50_50_Srk = new(
      Source: "Clapeyron.jl crit_mix", SourceVersion: "Clapeyron v0.6.29 (crit_mix), 2026-08-29",
      Eos: "SRK (Soave 1972 alpha)",
      ComponentNames: ["ethane", "n-pentane"],
      Z: [0.5, 0.5],
      Kij: null,
      Tc: 423.5963024503961,
      Pc: 5903201.865343138,
      Vc: 0.0002548584299288682,
      Notes: "Use CubicEoSBuilder.SRKSoaveOriginal — the Graboski-Daubert default alpha is a "
           + "different model.");
}
