/*
 * Exposes binary interaction parameter estimation to worksheets, either as a single
 * Chueh-Prausnitz value for one pair or as a full N×N matrix whose correlation is picked by a
 * method string. The matrix path parses names and props into components and normalizes the method
 * text. It then hands off to KijEstimation.GenerateMatrix for the Nikos and Elliot-Daubert
 * correlations, or builds the Chueh-Prausnitz matrix locally from a fifth props column.
 * Temperature is optional at the worksheet level and is checked only on the branches that pass it
 * on.
 */
using System;
using Mimebex.Engineering.Thermodynamics.Eos.Kij;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.PO.Module.Udf.Category.EoS;

/// <summary>Binary interaction parameter (kij) estimation worksheet functions.</summary>
public static class KijFunctions
{
    /// <summary>Estimates kij from critical volumes (Chueh-Prausnitz correlation).</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.Kij_ChuehPrausnitz,
        Description = "Estimates binary interaction parameter kij from critical volumes using Chueh-Prausnitz correlation, [dimensionless].")]
    public static double KijChuehPrausnitz(
        [ExcelUDFParameter(UnicodeName = "Vc_i", Description = "Critical volume of component i, [m3/mol].")] double vci,
        [ExcelUDFParameter(UnicodeName = "Vc_j", Description = "Critical volume of component j, [m3/mol].")] double vcj) =>
        KijEstimation.ChuehPrausnitz(vci, vcj, 3.0);

    /// <summary>Generates an N×N binary interaction parameter matrix using one of the available correlations.</summary>
    [ExcelUDF(
        UnicodeName = EosFunctionNames.Kij_Matrix,
        Description = "Generates the N×N binary interaction parameter matrix using correlation. Methods: 'Nikos' (PR, T-dependent), 'Elliot-Daubert' (SRK), 'Chueh-Prausnitz'. Returns N rows by N columns, both in the order of names: symmetric, with zeros on the diagonal.")]
    public static double[,] KijMatrix(
        [ExcelUDFParameter(UnicodeName = "names", Description = "Component names (N×1 range) for type identification (N2, CO2, H2S, C1, etc.).")] string[] names,
        [ExcelUDFParameter(UnicodeName = "props", Description = "Component properties (N×4 range: Tc, Pc, omega, Mw). For 'Chueh-Prausnitz', add a 5th column: critical volume Vc, [m3/mol].")] double[,] props,
        [ExcelUDFParameter(UnicodeName = "method", Description = "'Nikos' (PR), 'Elliot-Daubert' (SRK), or 'Chueh-Prausnitz'.")] string method,
        [ExcelUDFParameter(UnicodeName = "T", Description = "Optional. Temperature, required by 'Nikos' and by 'Elliot-Daubert' (its N2 pairs past the table are T-dependent), not used by 'Chueh-Prausnitz', [K]. Omitted: refused unless the method is 'Chueh-Prausnitz'.")] double T = double.NaN)
    {
        // Parsing happens before the method is examined, so any failure in names or props surfaces
        // even when the method is unknown. The Chueh-Prausnitz branch does not use these
        // components and reads props directly.
        var components = ArrayHelpers.ParsePropsArrayWithNames(names, props);

        // Upper-casing and removing hyphens and spaces lets 'Elliot-Daubert', 'elliot daubert' and
        // 'ElliotDaubert' all reach the ELLIOTDAUBERT case. The original method text is kept for
        // the error messages.
        return method.ToUpperInvariant().Replace("-", "").Replace(" ", "") switch
        {
            "NIKOS" => KijEstimation.GenerateMatrix(components, "PR", RequireTemperature(T, method)),
            "ELLIOTDAUBERT" => KijEstimation.GenerateMatrix(components, "SRK", RequireTemperature(T, method)),
            "CHUEHPRAUSNITZ" => ChuehPrausnitzMatrix(names, props),
            _ => throw new ArgumentException(
                $"Unknown kij method '{method}'. Use 'Nikos' (PR), 'Elliot-Daubert' (SRK), or 'Chueh-Prausnitz'.")
        };
    }

    /// <summary>Builds the N×N matrix from critical volumes in column 5 of props.</summary>
    private static double[,] ChuehPrausnitzMatrix(string[] names, double[,] props)
    {
        // The row count of props sets N; in this method, names serves only to label error
        // messages.
        var n = props.GetLength(0);
        // Props with only the usual four columns carry no critical volume, so they are refused
        // here, and the message points to the single-pair function instead.
        if (props.GetLength(1) < 5)
        {
            throw new ArgumentException(
                "Chueh-Prausnitz needs each component's critical volume: add it to props as a 5th column " +
                "(Tc, Pc, omega, Mw, Vc [m3/mol]), or use PO.EoS.Kij.ChuehPrausnitz(Vc_i, Vc_j) for one pair.");
        }

        var criticalVolume = new double[n];
        for (var i = 0; i < n; i++)
        {
            // Index 4 is the fifth column, Vc.
            criticalVolume[i] = props[i, 4];
            // Writing the test as not-greater-than-zero also refuses NaN, which fails every
            // comparison, along with zero and negative volumes.
            if (!(criticalVolume[i] > 0.0))
            {
                throw new ArgumentException(
                    $"Critical volume Vc for {names[i]} (props row {i + 1}, column 5) must be positive; got {criticalVolume[i]}.");
            }
        }

        var matrix = new double[n, n];
        for (var i = 0; i < n; i++)
        {
            for (var j = 0; j < n; j++)
            {
                // The diagonal is set to zero. Each off-diagonal cell uses the same third
                // argument, 3.0, as KijChuehPrausnitz, so a cell here equals the single-pair
                // result for those two volumes.
                matrix[i, j] = i == j
                    ? 0.0
                    : KijEstimation.ChuehPrausnitz(criticalVolume[i], criticalVolume[j], 3.0);
            }
        }

        return matrix;
    }

    /// <summary>
    /// The temperature-dependent kij cannot be evaluated without a temperature, so a NaN must not reach the estimator.
    /// </summary>
    private static double RequireTemperature(double T, string method) => double.IsNaN(T)
        ? throw new ArgumentException($"T is required for the '{method}' method: its kij depend on temperature. Pass T in K.", nameof(T))
        : T;
}
