namespace Mimebex.Engineering.PVT.Quality;

/// <summary>
/// The pass/fail result of all five Coats identities at one point. A value type (exactly five
/// <see cref="bool"/>s) so the per-interval arrays in <see cref="CoatsPvtConsistency"/> allocate
/// nothing beyond that.
/// </summary>
/// <remarks>
/// Use the per-check booleans (or <see cref="All"/>) when the code just branches; use
/// <see cref="Failures"/> when it needs to say <b>which</b> checks failed.
/// </remarks>
public readonly record struct CoatsChecks(
    bool SaturatedOilCompressibility,
    bool SaturatedGasCompressibility,
    bool DissolvedRatioProduct,
    bool PositiveFreeGas,
    bool PositiveFreeOil)
{
    /// <summary>True when all five identities hold.</summary>
    public bool All => SaturatedOilCompressibility && SaturatedGasCompressibility
                       && DissolvedRatioProduct && PositiveFreeGas && PositiveFreeOil;

    /// <summary>
    /// The checks that failed, in <see cref="CoatsCheck"/> declaration order; empty when
    /// <see cref="All"/> is true (allocates nothing in that case).
    /// </summary>
    public IReadOnlyList<CoatsCheck> Failures
    {
        get
        {
            // Returning before the list is built means a fully passing result allocates nothing;
            // callers still get an empty list, never null.
            if (All) return [];

            // Five is the most that can fail, so the list never grows. The order of the adds below
            // sets the reported order, which must match the CoatsCheck declaration order.
            var failures = new List<CoatsCheck>(5);
            if (!SaturatedOilCompressibility) failures.Add(CoatsCheck.SaturatedOilCompressibility);
            if (!SaturatedGasCompressibility) failures.Add(CoatsCheck.SaturatedGasCompressibility);
            if (!DissolvedRatioProduct) failures.Add(CoatsCheck.DissolvedRatioProduct);
            if (!PositiveFreeGas) failures.Add(CoatsCheck.PositiveFreeGas);
            if (!PositiveFreeOil) failures.Add(CoatsCheck.PositiveFreeOil);
            return failures;
        }
    }

    /// <summary>Element-wise conjunction of two result sets.</summary>
    internal CoatsChecks And(in CoatsChecks other) => new(
        SaturatedOilCompressibility && other.SaturatedOilCompressibility,
        SaturatedGasCompressibility && other.SaturatedGasCompressibility,
        DissolvedRatioProduct && other.DissolvedRatioProduct,
        PositiveFreeGas && other.PositiveFreeGas,
        PositiveFreeOil && other.PositiveFreeOil);
}
