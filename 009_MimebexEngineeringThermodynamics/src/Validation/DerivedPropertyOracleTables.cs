using System.Collections.Generic;
using Mimebex.Engineering.Thermodynamics.Eos;

namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>
/// One reference point for SRK/PR *derived* properties (Cp, Cv, Joule–Thomson,
/// speed of sound) against NeqSim's thermo java (<c>SystemSrkCPAstatoil</c> /
/// <c>SystemPrEos</c>). Schema mirrors <see cref="Rachford.RachfordRiceOraclePoint"/>
/// and the mixing-rule oracle.
/// </summary>
/// <param name="Kij">Optional symmetric binary interaction matrix (row-major), or
/// <c>null</c> for zero interactions.</param>
public sealed record DerivedPropertyOraclePoint(
    string Id,
    string Eos,              // "SRK" or "PR"
    bool Peneloux,           // Peneloux volume-translation variant
    string[] Components,     // NeqSim CAS query names
    double[] Z,              // mole fractions
    double[,]? Kij,          // optional symmetric binary interaction matrix
    double T,                // K
    double P,                // Pa
    Phase Phase,             // phase passed to the C# property API
    double Cp,               // J/(mol·K)
    double Cv,               // J/(mol·K)
    double JouleThomson,     // K/Pa
    double SpeedOfSound,     // m/s
    string Notes);

/// <summary>
/// Reference points for SRK/PR derived properties generated from a pinned commit
/// of equinor/neqsim via <c>tools/oracle/neqsim_derived_properties.py</c>.
/// </summary>
public static class DerivedPropertyOracleTables
{
    /// <summary>Provenance: equinor/neqsim, branch main, commit
    /// 9b1366b6d3f3a8f1b170fbd0c623692fa5252a1a.</summary>
    public const string SourceVersion = "equinor/neqsim@9b1366b6d3f3a8f1b170fbd0c623692fa5252a1a";

    /// <summary>
    /// Builds one point from named arguments so each row reads like the generator's output. Every
    /// row field calls this from a static initializer, so it runs while the class is being
    /// initialized. An exception thrown here, such as a pair index past the component count,
    /// therefore surfaces as a TypeInitializationException on first use of any member of this
    /// class, not at the offending row. Each Peneloux row repeats the Cp and Cv of its plain row
    /// except in the last digit or two (87.27749617186882 against 87.27749617186885 for CO2 PR at
    /// 250 K), while Joule–Thomson and speed of sound differ. Comparisons between paired rows need
    /// a tolerance for that reason.
    /// </summary>
    private static DerivedPropertyOraclePoint Row(string id, string eos, bool peneloux,
        string[] names, double[] z, double t, double p, Phase phase,
        double cp, double cv, double jouleThomson, double speedOfSound,
        (int i, int j, double v)[]? kij = null, string? notes = null)
    {
        // A point signals zero interactions with null rather than with a zero matrix, so a row
        // without pairs carries no matrix at all.
        double[,]? kijMatrix = null;
        // An empty pair list is handled the same as a missing one, so no point ever holds a matrix
        // built from no entries.
        if (kij is not null && kij.Length > 0)
        {
            // The matrix is square in the number of components, and every entry starts at 0.0, so
            // only the listed pairs become nonzero. For the lean gas, four names give a 4×4 matrix
            // whose only nonzero cells are [0,3] and [3,0], both 0.12, which is the methane–carbon
            // dioxide pair.
            kijMatrix = new double[names.Length, names.Length];
            // Pairs are applied in list order. A later pair for the same two components, given in
            // either order, overwrites an earlier one. Both indices must lie in 0..names.Length-1,
            // or the write below throws.
            foreach (var (i, j, v) in kij)
            {
                // A pair whose i equals j sets a diagonal cell, and both writes then land on that
                // same cell.
                kijMatrix[i, j] = v;
                kijMatrix[j, i] = v; // oracle matrices are symmetric
            }
        }

        // The record takes Kij right after Z, earlier than Row's optional kij parameter. Most
        // arguments here are doubles, so swapping two of them (cp and cv, or t and p) still
        // compiles and silently changes every row. The names and z arrays are passed in as the
        // same instances, so a point's Components and Z are the arrays written in its row.
        return new DerivedPropertyOraclePoint(id, eos, peneloux, names, z, kijMatrix,
            t, p, phase, cp, cv, jouleThomson, speedOfSound, notes);
    }
    
    /// <summary>id=Methane_PR_300K_2MPa; Eos=PR; Peneloux=False; T=300 K; P=2 MPa; Phase=Vapor; Cp=37.71249032055558 J/(mol·K); Cv=27.57909256012362 J/(mol·K); JouleThomson=4.799436236470964e-06 K/Pa; SpeedOfSound=442.1053281495874 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Methane_PR_300K_2MPa = Row(
        id: "Methane_PR_300K_2MPa", eos: "PR", peneloux: false,
        names: new[] { "methane" },
        z: new[] { 1.0 },
        t: 300, p: 2000000, phase: Phase.Vapor,
        cp: 37.71249032055558, cv: 27.57909256012362, jouleThomson: 4.799436236470964e-06,
        speedOfSound: 442.1053281495874,
        kij: null,
        notes: null);

    /// <summary>id=Methane_SRK_300K_2MPa; Eos=SRK; Peneloux=False; T=300 K; P=2 MPa; Phase=Vapor; Cp=37.73403421694025 J/(mol·K); Cv=27.64359007015421 J/(mol·K); JouleThomson=4.408664346586609e-06 K/Pa; SpeedOfSound=446.0670073859947 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Methane_SRK_300K_2MPa = Row(
        id: "Methane_SRK_300K_2MPa", eos: "SRK", peneloux: false,
        names: new[] { "methane" },
        z: new[] { 1.0 },
        t: 300, p: 2000000, phase: Phase.Vapor,
        cp: 37.73403421694025, cv: 27.64359007015421, jouleThomson: 4.408664346586609e-06,
        speedOfSound: 446.0670073859947,
        kij: null,
        notes: null);

    /// <summary>id=Methane_PR_Peneloux_300K_2MPa; Eos=PR; Peneloux=True; T=300 K; P=2 MPa; Phase=Vapor; Cp=37.71249032055558 J/(mol·K); Cv=27.57909256012362 J/(mol·K); JouleThomson=4.81315266341259e-06 K/Pa; SpeedOfSound=441.9139109612964 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Methane_PR_Peneloux_300K_2MPa = Row(
        id: "Methane_PR_Peneloux_300K_2MPa", eos: "PR", peneloux: true,
        names: new[] { "methane" },
        z: new[] { 1.0 },
        t: 300, p: 2000000, phase: Phase.Vapor,
        cp: 37.71249032055558, cv: 27.57909256012362, jouleThomson: 4.81315266341259e-06,
        speedOfSound: 441.9139109612964,
        kij: null,
        notes: null);

    /// <summary>id=Methane_SRK_Peneloux_300K_2MPa; Eos=SRK; Peneloux=True; T=300 K; P=2 MPa; Phase=Vapor; Cp=37.73403421694025 J/(mol·K); Cv=27.64359007015422 J/(mol·K); JouleThomson=4.422372942261643e-06 K/Pa; SpeedOfSound=445.8758129695638 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Methane_SRK_Peneloux_300K_2MPa = Row(
        id: "Methane_SRK_Peneloux_300K_2MPa", eos: "SRK", peneloux: true,
        names: new[] { "methane" },
        z: new[] { 1.0 },
        t: 300, p: 2000000, phase: Phase.Vapor,
        cp: 37.73403421694025, cv: 27.64359007015422, jouleThomson: 4.422372942261643e-06,
        speedOfSound: 445.8758129695638,
        kij: null,
        notes: null);

    /// <summary>id=Lean_PR_320K_5MPa; Eos=PR; Peneloux=False; T=320 K; P=5 MPa; Phase=Vapor; Cp=46.30621745657708 J/(mol·K); Cv=32.31592832017277 J/(mol·K); JouleThomson=4.56274065387335e-06 K/Pa; SpeedOfSound=403.7057818526249 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Lean_PR_320K_5MPa = Row(
        id: "Lean_PR_320K_5MPa", eos: "PR", peneloux: false,
        names: new[] { "methane", "ethane", "propane", "carbon dioxide" },
        z: new[] { 0.85, 0.1, 0.03, 0.02 },
        t: 320, p: 5000000, phase: Phase.Vapor,
        cp: 46.30621745657708, cv: 32.31592832017277, jouleThomson: 4.56274065387335e-06,
        speedOfSound: 403.7057818526249,
        kij: new[] { (0, 3, 0.12) },
        notes: null);

    /// <summary>id=Lean_SRK_320K_5MPa; Eos=SRK; Peneloux=False; T=320 K; P=5 MPa; Phase=Vapor; Cp=46.38357997662413 J/(mol·K); Cv=32.49281175762123 J/(mol·K); JouleThomson=4.275891065313076e-06 K/Pa; SpeedOfSound=412.2027237639469 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Lean_SRK_320K_5MPa = Row(
        id: "Lean_SRK_320K_5MPa", eos: "SRK", peneloux: false,
        names: new[] { "methane", "ethane", "propane", "carbon dioxide" },
        z: new[] { 0.85, 0.1, 0.03, 0.02 },
        t: 320, p: 5000000, phase: Phase.Vapor,
        cp: 46.38357997662413, cv: 32.49281175762123, jouleThomson: 4.275891065313076e-06,
        speedOfSound: 412.2027237639469,
        kij: new[] { (0, 3, 0.12) },
        notes: null);

    /// <summary>id=Lean_PR_Peneloux_320K_5MPa; Eos=PR; Peneloux=True; T=320 K; P=5 MPa; Phase=Vapor; Cp=46.30621745657708 J/(mol·K); Cv=32.31592832017277 J/(mol·K); JouleThomson=4.5823989498686855e-06 K/Pa; SpeedOfSound=402.9313230897758 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Lean_PR_Peneloux_320K_5MPa = Row(
        id: "Lean_PR_Peneloux_320K_5MPa", eos: "PR", peneloux: true,
        names: new[] { "methane", "ethane", "propane", "carbon dioxide" },
        z: new[] { 0.85, 0.1, 0.03, 0.02 },
        t: 320, p: 5000000, phase: Phase.Vapor,
        cp: 46.30621745657708, cv: 32.31592832017277, jouleThomson: 4.5823989498686855e-06,
        speedOfSound: 402.9313230897758,
        kij: new[] { (0, 3, 0.12) },
        notes: null);

    /// <summary>id=Lean_SRK_Peneloux_320K_5MPa; Eos=SRK; Peneloux=True; T=320 K; P=5 MPa; Phase=Vapor; Cp=46.38357997662413 J/(mol·K); Cv=32.49281175762123 J/(mol·K); JouleThomson=4.2955165735132635e-06 K/Pa; SpeedOfSound=411.4312808294299 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Lean_SRK_Peneloux_320K_5MPa = Row(
        id: "Lean_SRK_Peneloux_320K_5MPa", eos: "SRK", peneloux: true,
        names: new[] { "methane", "ethane", "propane", "carbon dioxide" },
        z: new[] { 0.85, 0.1, 0.03, 0.02 },
        t: 320, p: 5000000, phase: Phase.Vapor,
        cp: 46.38357997662413, cv: 32.49281175762123, jouleThomson: 4.2955165735132635e-06,
        speedOfSound: 411.4312808294299,
        kij: new[] { (0, 3, 0.12) },
        notes: null);

    /// <summary>id=Oil_PR_360K_25MPa; Eos=PR; Peneloux=False; T=360 K; P=25 MPa; Phase=Liquid; Cp=239.1780398506644 J/(mol·K); Cv=214.5362552309319 J/(mol·K); JouleThomson=-4.540737911528535e-07 K/Pa; SpeedOfSound=989.453714434031 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Oil_PR_360K_25MPa = Row(
        id: "Oil_PR_360K_25MPa", eos: "PR", peneloux: false,
        names: new[] { "methane", "n-butane", "n-decane" },
        z: new[] { 0.2, 0.2, 0.6 },
        t: 360, p: 25000000, phase: Phase.Liquid,
        cp: 239.1780398506644, cv: 214.5362552309319, jouleThomson: -4.540737911528535e-07,
        speedOfSound: 989.453714434031,
        kij: null,
        notes: null);

    /// <summary>id=Oil_SRK_360K_25MPa; Eos=SRK; Peneloux=False; T=360 K; P=25 MPa; Phase=Liquid; Cp=243.1351286393793 J/(mol·K); Cv=218.6328425812382 J/(mol·K); JouleThomson=-5.0145686820977e-07 K/Pa; SpeedOfSound=993.2430145213542 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Oil_SRK_360K_25MPa = Row(
        id: "Oil_SRK_360K_25MPa", eos: "SRK", peneloux: false,
        names: new[] { "methane", "n-butane", "n-decane" },
        z: new[] { 0.2, 0.2, 0.6 },
        t: 360, p: 25000000, phase: Phase.Liquid,
        cp: 243.1351286393793, cv: 218.6328425812382, jouleThomson: -5.0145686820977e-07,
        speedOfSound: 993.2430145213542,
        kij: null,
        notes: null);

    /// <summary>id=Oil_PR_Peneloux_360K_25MPa; Eos=PR; Peneloux=True; T=360 K; P=25 MPa; Phase=Liquid; Cp=239.1780398506644 J/(mol·K); Cv=214.5362552309319 J/(mol·K); JouleThomson=-3.249435075469176e-07 K/Pa; SpeedOfSound=797.4125050897946 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint Oil_PR_Peneloux_360K_25MPa = Row(
        id: "Oil_PR_Peneloux_360K_25MPa", eos: "PR", peneloux: true,
        names: new[] { "methane", "n-butane", "n-decane" },
        z: new[] { 0.2, 0.2, 0.6 },
        t: 360, p: 25000000, phase: Phase.Liquid,
        cp: 239.1780398506644, cv: 214.5362552309319, jouleThomson: -3.249435075469176e-07,
        speedOfSound: 797.4125050897946,
        kij: null,
        notes: null);

    /// <summary>id=CO2_PR_330K_2MPa; Eos=PR; Peneloux=False; T=330 K; P=2 MPa; Phase=Vapor; Cp=42.79865848933291 J/(mol·K); Cv=30.82292957113676 J/(mol·K); JouleThomson=9.095418064951288e-06 K/Pa; SpeedOfSound=269.7310699861156 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint CO2_PR_330K_2MPa = Row(
        id: "CO2_PR_330K_2MPa", eos: "PR", peneloux: false,
        names: new[] { "carbon dioxide" },
        z: new[] { 1.0 },
        t: 330, p: 2000000, phase: Phase.Vapor,
        cp: 42.79865848933291, cv: 30.82292957113676, jouleThomson: 9.095418064951288e-06,
        speedOfSound: 269.7310699861156,
        kij: null,
        notes: null);

    /// <summary>id=CO2_SRK_330K_2MPa; Eos=SRK; Peneloux=False; T=330 K; P=2 MPa; Phase=Vapor; Cp=42.86806471393822 J/(mol·K); Cv=30.91896883161222 J/(mol·K); JouleThomson=8.75048006286406e-06 K/Pa; SpeedOfSound=272.183349214375 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint CO2_SRK_330K_2MPa = Row(
        id: "CO2_SRK_330K_2MPa", eos: "SRK", peneloux: false,
        names: new[] { "carbon dioxide" },
        z: new[] { 1.0 },
        t: 330, p: 2000000, phase: Phase.Vapor,
        cp: 42.86806471393822, cv: 30.91896883161222, jouleThomson: 8.75048006286406e-06,
        speedOfSound: 272.183349214375,
        kij: null,
        notes: null);

    /// <summary>id=CO2_PR_Peneloux_330K_2MPa; Eos=PR; Peneloux=True; T=330 K; P=2 MPa; Phase=Vapor; Cp=42.7986584893329 J/(mol·K); Cv=30.82292957113676 J/(mol·K); JouleThomson=9.172869575653505e-06 K/Pa; SpeedOfSound=269.0210589405127 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint CO2_PR_Peneloux_330K_2MPa = Row(
        id: "CO2_PR_Peneloux_330K_2MPa", eos: "PR", peneloux: true,
        names: new[] { "carbon dioxide" },
        z: new[] { 1.0 },
        t: 330, p: 2000000, phase: Phase.Vapor,
        cp: 42.7986584893329, cv: 30.82292957113676, jouleThomson: 9.172869575653505e-06,
        speedOfSound: 269.0210589405127,
        kij: null,
        notes: null);

    /// <summary>id=CO2_SRK_Peneloux_330K_2MPa; Eos=SRK; Peneloux=True; T=330 K; P=2 MPa; Phase=Vapor; Cp=42.8680647139382 J/(mol·K); Cv=30.91896883161222 J/(mol·K); JouleThomson=8.827806174461242e-06 K/Pa; SpeedOfSound=271.4740089668558 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint CO2_SRK_Peneloux_330K_2MPa = Row(
        id: "CO2_SRK_Peneloux_330K_2MPa", eos: "SRK", peneloux: true,
        names: new[] { "carbon dioxide" },
        z: new[] { 1.0 },
        t: 330, p: 2000000, phase: Phase.Vapor,
        cp: 42.8680647139382, cv: 30.91896883161222, jouleThomson: 8.827806174461242e-06,
        speedOfSound: 271.4740089668558,
        kij: null,
        notes: null);

    /// <summary>id=CO2_PR_250K_8MPa; Eos=PR; Peneloux=False; T=250 K; P=8 MPa; Phase=Liquid; Cp=87.27749617186882 J/(mol·K); Cv=41.40855377444111 J/(mol·K); JouleThomson=7.19639967583855e-08 K/Pa; SpeedOfSound=639.9801421777718 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint CO2_PR_250K_8MPa = Row(
        id: "CO2_PR_250K_8MPa", eos: "PR", peneloux: false,
        names: new[] { "carbon dioxide" },
        z: new[] { 1.0 },
        t: 250, p: 8000000, phase: Phase.Liquid,
        cp: 87.27749617186882, cv: 41.40855377444111, jouleThomson: 7.19639967583855e-08,
        speedOfSound: 639.9801421777718,
        kij: null,
        notes: null);

    /// <summary>id=CO2_SRK_250K_8MPa; Eos=SRK; Peneloux=False; T=250 K; P=8 MPa; Phase=Liquid; Cp=90.42947355330693 J/(mol·K); Cv=43.84215615812376 J/(mol·K); JouleThomson=7.578506583152626e-08 K/Pa; SpeedOfSound=641.1060860716411 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint CO2_SRK_250K_8MPa = Row(
        id: "CO2_SRK_250K_8MPa", eos: "SRK", peneloux: false,
        names: new[] { "carbon dioxide" },
        z: new[] { 1.0 },
        t: 250, p: 8000000, phase: Phase.Liquid,
        cp: 90.42947355330693, cv: 43.84215615812376, jouleThomson: 7.578506583152626e-08,
        speedOfSound: 641.1060860716411,
        kij: null,
        notes: null);

    /// <summary>id=CO2_PR_Peneloux_250K_8MPa; Eos=PR; Peneloux=True; T=250 K; P=8 MPa; Phase=Liquid; Cp=87.27749617186885 J/(mol·K); Cv=41.4085537744411 J/(mol·K); JouleThomson=1.099442425424748e-07 K/Pa; SpeedOfSound=586.6277154200665 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint CO2_PR_Peneloux_250K_8MPa = Row(
        id: "CO2_PR_Peneloux_250K_8MPa", eos: "PR", peneloux: true,
        names: new[] { "carbon dioxide" },
        z: new[] { 1.0 },
        t: 250, p: 8000000, phase: Phase.Liquid,
        cp: 87.27749617186885, cv: 41.4085537744411, jouleThomson: 1.099442425424748e-07,
        speedOfSound: 586.6277154200665,
        kij: null,
        notes: null);

    /// <summary>id=CO2_SRK_Peneloux_250K_8MPa; Eos=SRK; Peneloux=True; T=250 K; P=8 MPa; Phase=Liquid; Cp=90.42947355330695 J/(mol·K); Cv=43.84215615812376 J/(mol·K); JouleThomson=1.1244148575498661e-07 K/Pa; SpeedOfSound=593.8440891390348 m/s. Notes: <c>null</c>.</summary>
    public static readonly DerivedPropertyOraclePoint CO2_SRK_Peneloux_250K_8MPa = Row(
        id: "CO2_SRK_Peneloux_250K_8MPa", eos: "SRK", peneloux: true,
        names: new[] { "carbon dioxide" },
        z: new[] { 1.0 },
        t: 250, p: 8000000, phase: Phase.Liquid,
        cp: 90.42947355330695, cv: 43.84215615812376, jouleThomson: 1.1244148575498661e-07,
        speedOfSound: 593.8440891390348,
        kij: null,
        notes: null);

    /// <summary>All reference points of this table, in declaration order.</summary>
    public static IReadOnlyList<DerivedPropertyOraclePoint> Points { get; } =
    [
        Methane_PR_300K_2MPa, Methane_SRK_300K_2MPa, Methane_PR_Peneloux_300K_2MPa, Methane_SRK_Peneloux_300K_2MPa,
        Lean_PR_320K_5MPa, Lean_SRK_320K_5MPa, Lean_PR_Peneloux_320K_5MPa, Lean_SRK_Peneloux_320K_5MPa,
        Oil_PR_360K_25MPa, Oil_SRK_360K_25MPa, Oil_PR_Peneloux_360K_25MPa,
        CO2_PR_330K_2MPa, CO2_SRK_330K_2MPa, CO2_PR_Peneloux_330K_2MPa, CO2_SRK_Peneloux_330K_2MPa,
        CO2_PR_250K_8MPa, CO2_SRK_250K_8MPa, CO2_PR_Peneloux_250K_8MPa, CO2_SRK_Peneloux_250K_8MPa
    ];
}
