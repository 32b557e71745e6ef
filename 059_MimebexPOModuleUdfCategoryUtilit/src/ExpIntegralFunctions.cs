using Mimebex.Engineering.PTA.MathFunctions;
using Mimebex.Excel.Functions.Core;
using Mimebex.XllExpress.Aspects;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

/// <summary>
/// The exponential integral Ei(x).
/// </summary>
public static class ExpIntegralFunctions {

    /// <summary>
    /// Calculates the exponential integral Ei(x).
    /// </summary>
    /// <param name="x">The argument.</param>
    /// <returns>The exponential integral at x.</returns>
    [ExcelUDF(UnicodeName = "PO.Math.Ei", Description = "Calculates the exponential integral function Ei(x).")]
    public static double MathEi([ExcelUDFParameter(UnicodeName = "x", Description = "The argument.")] double x) {
        // Ei(x) diverges at x = 0, and whatever ExponentialIntegral returns or throws there
        // reaches the cell unchanged.
        return ExponentialIntegral.Evaluate(x);
    }
}
