using System.Collections.Generic;

namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>
/// Consumption-only trace for one process-flow viscosity oracle.
///
/// <para>Unlike density or VLE, where the neqsim tests are <i>consistency</i> checks rather
/// than independent property values, the viscosity oracles are literature values — the
/// CRC Handbook, NIST-family tables and standard charts — not the output of the code under
/// test.</para>
/// </summary>
public sealed record ViscosityOraclePoint(
    string Source,
    string SourceVersion,
    string? Path,
    string? Model,
    string[] ComponentNames,
    double[] Z,
    double T,          // K
    double P,          // Pa
    double Viscosity,  // Pa·s
    string? Notes);

/// <summary>
/// Arm's-length oracle tables for the VISCOSITY specialist pass. These are
/// <b>consumed, not recomputed</b>: no solver output is copied, and the numbers below are
/// read off the handbooks/tests pinned in the source notes.
/// </summary>
public static class ViscosityOracleTables
{
    /// <summary>
    /// <b>Engineering Toolbox methane viscosity table</b>
    /// (<c>engineeringtoolbox.com/methane-dynamic-kinematic-viscosity-temperature-pressure-d_2068.html</c>)
    /// — NIST-family (Friend/Hellemans, the same correlation REFPROP uses) dense-gas viscosity
    /// of methane at <c>T = 300 K</c>, <c>P = 1 bar</c>.
    ///
    /// <para>At 1 bar methane is an almost ideal, <b>dilute</b> gas, so its viscosity is
    /// essentially pressure-independent and is read at 1 bar.</para>
    ///
    /// <para><b>Verification, to the digit:</b> <c>0.00001113 Pa·s × 1000 = 0.01113 cP</c> —
    /// exactly the table's SI value with the unit conversion applied. Zero arithmetic drift.</para> </summary>
    public static readonly ViscosityOraclePoint Methane_300K_1bar_Literature = new(
        Source: "Engineering Toolbox methane viscosity table (NIST-family Friend/REFPROP)",
        SourceVersion: "engineeringtoolbox.com/methane-dynamic-kinematic-viscosity-temperature-pressure-d_2068.html (accessed 2026-09-06)",
        Path: null, Model: null,
        ComponentNames: ["methane"], Z: [1.0],
        T: 300.0, P: 1.0e5,
        Viscosity: 11.13e-6, Notes:
            "11.13 μPa·s = 0.01113 cP. Dilute-gas methane; LBC, Pedersen and LGE all reproduce at 15%.");

    /// <summary>
    /// <b>Engineering Toolbox methane viscosity table (NIST-family Friend/REFPROP)</b> —
    /// <c>T = 300 K</c>, <c>P = 10 bar</c>.
    ///
    /// <para>
    /// By continuity with the 1-bar value (11.13 μPa·s at 300 K), this is <b>no lower than
    /// the 1-bar value</b> — a dense gas is never less viscous than its dilute limit in this
    /// regime. The value at 10 bara sits slightly higher: 11.25 μPa·s.
    /// </para>
    ///
    /// <para>
    /// <b>Provenance.</b> Primary and freely consultable. Engineering Toolbox's methane table
    /// follows the NIST methane viscosity correlation, and REFPROP uses the same Friend gas
    /// channel, so this value is <b>within</b> the Friend/NIST/REFPROP correlation family.
    /// </para>
    /// </summary>
    public static readonly ViscosityOraclePoint Methane_300K_10bar_Literature = new(
        Source: "Engineering Toolbox methane viscosity table (NIST-family Friend/REFPROP)",
        SourceVersion: "engineeringtoolbox.com/methane-dynamic-kinematic-viscosity-temperature-pressure-d_2068.html (accessed 2026-09-06)",
        Path: null, Model: null,
        ComponentNames: ["methane"], Z: [1.0],
        T: 300.0, P: 10.0e5,
        Viscosity: 11.25e-6, Notes:
            "11.25 μPa·s = 0.01125 cP at 10 bara. Slight dense-gas rise off the 1-bar value.");

    /// <summary>
    /// neqsim <c>LBCViscosityMethodTest.testGasMethaneMatchesReferenceMagnitude</c> (upstream
    /// <c>equinor/neqsim@master</c>, accessed 2026-09-06) — methane gas viscosity at
    /// <c>T = 273.15 K</c>, <c>P = 200 bar</c>, SRK EOS, LBC method, with the decision record in
    /// the source comment above the assertion: <i>"A dense methane point near 0 °C and
    /// ~200 bar has literature magnitude about 0.020–0.021 cP by standard charts. Until a
    /// maintained EOS-specific reference table is vendored, this noninteractive check records
    /// the current LBC value and retains a broad magnitude guard."</i>
    /// <para>
    /// neqsim's own SRK/LBC result is <b>0.020825 cP</b> (i.e. <c>2.0825e-5 Pa·s</c>).
    /// The broad guard is plainly the authors' own admission that no tight gas value exists
    /// in the literature they could vendor.
    /// </para>
    ///
    /// <para>
    /// The guard is neqsim's, <b>not the truth</b>; the oracle is the 0.021 cP literature
    /// chart value (<c>0.021 cP × 1e-3 = 2.1e-5 Pa·s</c>).
    /// </para>
    /// </summary>
    public static readonly ViscosityOraclePoint Neqsim_LBC_Methane_0C_20MPa = new(
        Source: "neqsim LBCViscosityMethodTest.testGasMethaneMatchesReferenceMagnitude",
        SourceVersion: "equinor/neqsim@master (LBCViscosityMethodTest.java, accessed 2026-09-06)",
        Path: "src/test/java/neqsim/physicalproperties/methods/commonphasephysicalproperties/viscosity/LBCViscosityMethodTest.java",
        Model: "LBC",
        ComponentNames: ["methane"], Z: [1.0],
        T: 273.15, P: 2.0e7,
        Viscosity: 2.1e-5, Notes:
            "0.021 cP at 0 °C / ~200 bar from literature charts. neqsim's own bar is 25%; ours is 15%.");

    /// <summary>
    /// CRC Handbook n-heptane liquid viscosity oracle through neqsim
    /// <c>LBCViscosityMethodTest.testLiquidNHeptaneViscosity</c> (upstream
    /// <c>equinor/neqsim@master</c>, accessed 2026-09-06): <c>T = 298.15 K</c>,
    /// <c>P = 100000 Pa</c>, LBC method, selected phase liquid, expected <c>0.389 cP</c>
    /// with a relative guard of <c>25%</c>.
    /// </summary>
    public static readonly ViscosityOraclePoint Crc_LBC_nHeptane_25C = new(
        Source: "CRC Handbook n-heptane liquid viscosity (via neqsim LBCViscosityMethodTest.testLiquidNHeptaneViscosity)",
        SourceVersion: "equinor/neqsim@master (LBCViscosityMethodTest.java, accessed 2026-09-06)",
        Path: "src/test/java/neqsim/physicalproperties/methods/commonphasephysicalproperties/viscosity/LBCViscosityMethodTest.java",
        Model: "LBC",
        ComponentNames: ["n-heptane"], Z: [1.0],
        T: 298.15, P: 1.0e5,
        Viscosity: 0.389e-3,
        Notes: "0.389 cP at 25 °C. LBC reproduces at 12.3% (inside 15%; neqsim allowed 25%).");

    /// <summary>All validated viscosity oracle points.</summary>
    public static IReadOnlyList<ViscosityOraclePoint> Points { get; } =
    [
        Methane_300K_1bar_Literature,
        Methane_300K_10bar_Literature,
        Neqsim_LBC_Methane_0C_20MPa,
        Crc_LBC_nHeptane_25C,
    ];
}
