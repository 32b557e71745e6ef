/*
 * Holds a fixed set of reference points for checking a Parachor interfacial tension calculation.
 * Two private factories fill one shared constructor: Literature builds single-component saturated
 * points from the NIST table, and NeqSim builds two-component points with their own equilibrium
 * phase compositions. The two factories attach different tolerances: a loose 5% bound for measured
 * data and a near-round-off bound where the same formula is recomputed. Each point is a static
 * readonly field that Points then gathers. Static initializers run in textual order, so Points
 * must stay below every field it lists or it would collect nulls.
 */
using System.Collections.Generic;

namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>
/// Primary literature and NeqSim push-down reference points for Parachor interfacial tension.
/// </summary>
public static class InterfacialTensionOracleTables
{
    /// <summary>
    /// Conservative bound for Parachor-versus-measurement deviation.
    /// </summary>
    public const double LiteratureTolerance = 0.05;

    /// <summary>
    /// Same-formula tolerance for the NeqSim code-path points.
    /// </summary>
    public const double NeqSimFormulaTolerance = 1e-8;

    /// <summary>
    /// These provenance strings are copied into the Source, SourceVersion and Path of each point
    /// built below.
    /// </summary>
    private const string NistSource = "NIST Chemistry WebBook saturation table; surface tension is Mulero, Cachadiña and Parra (2012)";
    private const string NistVersion = "webbook.nist.gov/cgi/fluid.cgi (fetched 2026-10-18, Digits=6)";
    private const string NeqSimSource = "neqsim ParachorSurfaceTension (Python neqsim 3.24.0, classic mixing, SRK, volume correction off)";
    private const string NeqSimVersion = "equinor/neqsim v3.24.0 @ 9b1366b6d3f3a8f1b170fbd0c623692fa5252a1a (captured 2026-10-18)";
    private const string NeqSimPath = "src/main/java/neqsim/physicalproperties/interfaceproperties/surfacetension/ParachorSurfaceTension.java";

    /// <summary>
    /// For a pure fluid, the liquid and vapour compositions are both {1.0} and the
    /// database-parachor flag is true. The version text is the fetch note followed by "; ID=" and
    /// the NIST identifier, so ethane becomes its own fetch string plus "; ID=C74840". The ethane,
    /// n-nonane and n-decane rows pass their own fetch note, and all other rows fall back to
    /// NistVersion. These points carry no code path.
    /// </summary>
    private static InterfacialTensionOraclePoint Literature(string id, string nistId, string[] names, double[] parachors, double temperature, double pressure, double liquidMolarDensity, double vaporMolarDensity, double tension, string notes, string? fetched = null) =>
        new(id, NistSource, (fetched ?? NistVersion) + "; ID=" + nistId, null, names, new[] { 1.0 }, new[] { 1.0 }, parachors, true, temperature, pressure, liquidMolarDensity, vaporMolarDensity, tension, LiteratureTolerance, notes);

    /// <summary>
    /// The caller supplies the liquid and vapour mole fractions, listed in the same order as names
    /// and parachors. The caller also decides whether database parachors apply.
    /// </summary>
    private static InterfacialTensionOraclePoint NeqSim(string id, string[] names, double[] liquid, double[] vapor, double[] parachors, bool useDatabaseParachors, double temperature, double pressure, double liquidMolarDensity, double vaporMolarDensity, double tension, string notes) =>
        new(id, NeqSimSource, NeqSimVersion, NeqSimPath, names, liquid, vapor, parachors, useDatabaseParachors, temperature, pressure, liquidMolarDensity, vaporMolarDensity, tension, NeqSimFormulaTolerance, notes);

    /// <summary>
    /// The arguments after the parachor are temperature in K, pressure in Pa, liquid and vapour
    /// molar density in mol/m3, and tension in N/m. Under the Macleod–Sugden relation, with
    /// densities in mol/cm3, this row gives (231.5 × (0.0086812 − 0.0000237))^4 ≈ 16.13 mN/m. That
    /// is about 0.7% from the tabulated 16.03 mN/m, well inside 5%.
    /// </summary>
    public static readonly InterfacialTensionOraclePoint Nist_nPentane_292_947K =
        Literature("Nist_nPentane_292_947K", "C109660", new[] { "n-pentane" }, new[] { 231.5 }, 292.947, 56125.1, 8681.2, 23.727, 0.0160288, "Saturated. σ = 0.0160288 N/m. Liquid 8681.2 mol/m3, vapour 23.727 mol/m3.");

    public static readonly InterfacialTensionOraclePoint Nist_nHexane_291_836K =
        Literature("Nist_nHexane_291_836K", "C110543", new[] { "n-hexane" }, new[] { 271.0 }, 291.836, 15221.7, 7664.35, 6.35285, 0.0185431, "Saturated. σ = 0.0185431 N/m. Liquid 7664.35 mol/m3, vapour 6.35285 mol/m3.");

    public static readonly InterfacialTensionOraclePoint Nist_nHeptane_292_448K =
        Literature("Nist_nHeptane_292_448K", "C142825", new[] { "n-heptane" }, new[] { 312.5 }, 292.448, 4559.72, 6829.69, 1.8857, 0.0203053, "Saturated. σ = 0.0203053 N/m. Liquid 6829.69 mol/m3, vapour 1.8857 mol/m3.");

    public static readonly InterfacialTensionOraclePoint Nist_nOctane_313_093K =
        Literature("Nist_nOctane_313_093K", "C111659", new[] { "n-octane" }, new[] { 351.5 }, 313.093, 4141.39, 6008.17, 1.5997, 0.0196951, "Saturated. σ = 0.0196951 N/m. Liquid 6008.17 mol/m3, vapour 1.5997 mol/m3.");

    public static readonly InterfacialTensionOraclePoint Nist_Ethane_180_565K =
        Literature("Nist_Ethane_180_565K", "C74840", new[] { "ethane" }, new[] { 110.5 }, 180.565, 81204.5, 18251.7, 55.6806, 0.0168293, "Saturation row at 180.565 K. Quayle parachor 110.5. σ = 0.0168293 N/m. P = 81204.5 Pa. Liquid 18251.7 mol/m3, vapour 55.6806 mol/m3.", "webbook.nist.gov/cgi/fluid.cgi (fetched 2026-10-19, Digits=6)");

    public static readonly InterfacialTensionOraclePoint Nist_Propane_250_208K =
        Literature("Nist_Propane_250_208K", "C74986", new[] { "propane" }, new[] { 150.3 }, 250.208, 219645.0, 12656.2, 112.847, 0.0131174, "Saturated, below Tc. σ = 0.0131174 N/m. Liquid 12656.2 mol/m3, vapour 112.847 mol/m3.");

    public static readonly InterfacialTensionOraclePoint Nist_nNonane_332_207K =
        Literature("Nist_nNonane_332_207K", "C111842", new[] { "n-nonane" }, new[] { 391.1 }, 332.207, 3802.11, 5356.05, 1.38393, 0.0191873, "Default pressure-increment table. The row nearest 293.15 K is 332.207 K, the first liquid point after the triple point. Quayle parachor 391.1. σ = 0.0191873 N/m. Liquid 5356.05 mol/m3, vapour 1.38393 mol/m3.", "webbook.nist.gov/cgi/fluid.cgi (fetched 2026-10-19, Digits=6)");

    public static readonly InterfacialTensionOraclePoint Nist_nDecane_349_893K =
        Literature("Nist_nDecane_349_893K", "C124185", new[] { "n-decane" }, new[] { 431.15 }, 349.893, 3506.4, 4821.17, 1.21203, 0.0186214, "Default pressure-increment table. The row nearest 293.15 K is 349.893 K. Quayle parachor 431.15. σ = 0.0186214 N/m. Liquid 4821.17 mol/m3, vapour 1.21203 mol/m3.", "webbook.nist.gov/cgi/fluid.cgi (fetched 2026-10-19, Digits=6)");

    /// <summary>
    /// Each composition array sums to 1. With mixing summed over components, this row gives 250.13
    /// × 0.0072054 − 196.83 × 0.0000413 ≈ 1.7942. Raised to the fourth power, that is ≈ 10.362
    /// mN/m, matching 0.0103624 N/m.
    /// </summary>
    public static readonly InterfacialTensionOraclePoint NeqSim_iC4nC6_300K_1bar =
        NeqSim("NeqSim_iC4nC6_300K_1bar", new[] { "i-butane", "n-hexane" }, new[] { 0.23316603278798684, 0.7668339672120131 }, new[] { 0.8287320079891936, 0.1712679920108065 }, new[] { 181.5, 271.0 }, true, 300.0, 100000.0, 7205.398166614191, 41.26857114643009, 0.010362377912011844, "Feed 0.40/0.60. σ = 0.010362377912 N/m.");

    public static readonly InterfacialTensionOraclePoint NeqSim_iC4nC6_340K_2bar =
        NeqSim("NeqSim_iC4nC6_340K_2bar", new[] { "i-butane", "n-hexane" }, new[] { 0.12677237343156392, 0.8732276265684361 }, new[] { 0.5675324072710853, 0.4324675927289147 }, new[] { 181.5, 271.0 }, true, 340.0, 200000.0, 6574.8498112677225, 74.63266811306049, 0.008171810136144382, "Feed 0.40/0.60. σ = 0.008171810136 N/m.");

    /// <summary>
    /// At 10 bar the vapour density is near 400 mol/m3, so the subtracted vapour term is far larger
    /// here than in the 1 bar row.
    /// </summary>
    public static readonly InterfacialTensionOraclePoint NeqSim_N2nC6_300K_10bar =
        NeqSim("NeqSim_N2nC6_300K_10bar", new[] { "nitrogen", "n-hexane" }, new[] { 0.015748710005526845, 0.9842512899944732 }, new[] { 0.9754222794656456, 0.02457772053435434 }, new[] { 41.0, 271.0 }, true, 300.0, 1000000.0, 6864.165599744476, 401.926085935869, 0.010889622432665452, "Feed 0.30/0.70. σ = 0.010889622433 N/m.");

    public static readonly InterfacialTensionOraclePoint NeqSim_CO2iC5_300K_10bar =
        NeqSim("NeqSim_CO2iC5_300K_10bar", new[] { "carbon dioxide", "i-pentane" }, new[] { 0.12115854253220447, 0.8788414574677955 }, new[] { 0.8922137914819794, 0.1077862085180205 }, new[] { 78.0, 225.0 }, true, 300.0, 1000000.0, 8421.231795637985, 429.5682107591101, 0.008440485547106443, "Feed 0.40/0.60. σ = 0.008440485547 N/m.");

    /// <summary>
    /// This is the only point that passes false for database parachors. Its own parachors, 77.3 and
    /// 191.7, are the values the result was built from. The table values 77.0 and 189.9 would shift
    /// σ by roughly four times their relative change, well beyond the 1e-8 tolerance.
    /// </summary>
    public static readonly InterfacialTensionOraclePoint NeqSim_C1nC4_300K_20bar =
        NeqSim("NeqSim_C1nC4_300K_20bar", new[] { "methane", "n-butane" }, new[] { 0.09542082642782022, 0.9045791735721797 }, new[] { 0.8356249351028912, 0.1643750648971088 }, new[] { 77.3, 191.7 }, false, 300.0, 2000000.0, 9442.213009779756, 866.9622693408887, 0.0069502835587684055, "Feed 0.50/0.50. NeqSim parachors 77.3 and 191.7. The database table is 77.0 and 189.9, and this row does not use it. σ = 0.006950283559 N/m.");

    /// <summary>
    /// The list has thirteen points: the eight NIST points first, then the five NeqSim points.
    /// </summary>
    public static IReadOnlyList<InterfacialTensionOraclePoint> Points { get; } =
        [
            Nist_nPentane_292_947K,
            Nist_nHexane_291_836K,
            Nist_nHeptane_292_448K,
            Nist_nOctane_313_093K,
            Nist_Ethane_180_565K,
            Nist_Propane_250_208K,
            Nist_nNonane_332_207K,
            Nist_nDecane_349_893K,
            NeqSim_iC4nC6_300K_1bar,
            NeqSim_iC4nC6_340K_2bar,
            NeqSim_N2nC6_300K_10bar,
            NeqSim_CO2iC5_300K_10bar,
            NeqSim_C1nC4_300K_20bar,
        ];
}
