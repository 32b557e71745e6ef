using System.Collections.Generic;

namespace Mimebex.Engineering.Thermodynamics.Validation;

/// <summary>
/// One PT-flash oracle row taken from a published upstream source.
/// </summary>
public sealed record FlashOraclePoint(
    string Source,
    string SourceVersion,
    string Eos,
    string[] ComponentNames,
    double[] Z,
    double T,
    double P,
    double V,
    double[] X,
    double[] Y,
    double[] K,
    string Notes);

/// <summary>
/// Published cross-checks.
/// </summary>
public static class FlashOracleTables
{
    // ── MultiComponentFlash.jl  (README example) ──────────────────────────
    // z = [0.4, 0.6], T = 303.15, P = 5 MPa, V = 0.20785284212697513
    // X = [0.24266084237653415, 0.7573391576234659]
    // Y = [0.999634651410856, 0.00036534858914410106]
    // K = [4.119472435769978, 0.00048241080032170367]

    public static readonly FlashOraclePoint MultiComponentFlash_MethaneNDecane_PR = new(
        "MultiComponentFlash.jl README",
        "docs/README quick-start (github.com/moyner/MultiComponentFlash.jl)",
        "Peng-Robinson",
        new[] { "methane", "n-decane" },
        new[] { 0.4, 0.6 },
        303.15, 5e6, 0.20785284212697513,
        new[] { 0.24266084237653415, 0.7573391576234659 },
        new[] { 0.999634651410856, 0.00036534858914410106 },
        new[] { 4.119472435769978, 0.00048241080032170367 },
        "Julia MolecularProperty.(names) pure props may differ slightly from Mimebex ComponentDatabase.");

    // Same README: solve_rachford_rice with constant K = [0.1, 9], z = [0.7, 0.3]; root β ≈ 0.24583.

    public static readonly RachfordRiceOraclePoint MultiComponentFlash_ConstantK_RR = new(
        "MultiComponentFlash.jl README",
        "docs/README solve_rachford_rice quick-start",
        new[] { 0.1, 9.0 },
        new[] { 0.7, 0.3 },
        0.24583333333333332);

    /// <summary>Sampled PT-flash oracle rows.</summary>
    public static IReadOnlyList<FlashOraclePoint> PtFlashPoints { get; } =
        [MultiComponentFlash_MethaneNDecane_PR];
}
