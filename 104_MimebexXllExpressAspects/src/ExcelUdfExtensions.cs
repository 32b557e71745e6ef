using System.Globalization;
using System.Text;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.XllExpress.Aspects;

/// <summary>
/// Extension methods for <see cref="ExcelUDF"/> that produce worksheet formula strings and
/// copy/paste snippet arrays for UDF documentation sheets.
/// </summary>
public static class ExcelUdfExtensions
{
    /// <summary>
    /// Returns the formula as it would appear in a cell without parameters.
    /// e.g. "=Mimebex.Add()"
    /// </summary>
    public static string FormulaBlank(this ExcelUDF udf)
    {
        ArgumentNullException.ThrowIfNull(udf);
        return $"=" + udf.UnicodeName.ToString(CultureInfo.CurrentCulture) + "()";
    }

    /// <summary>
    /// Returns the formula with its parameter names, separated by the current culture's list separator.
    /// </summary>
    public static string FormulaComplete(this ExcelUDF udf)
    {
        ArgumentNullException.ThrowIfNull(udf);

        // The list separator follows the current culture, such as "," under en-US and ";" under
        // many European cultures. Parameters a and b therefore give "=Name(a,b)" or "=Name(a;b)".
        var udfParams = string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator,
            udf.ExcelUdfParameters.Select(x => x.UnicodeName).ToArray());
        return $"={udf.UnicodeName.ToString(CultureInfo.CurrentCulture)}({udfParams})";
    }

    /// <summary>
    /// Returns an array used to place a UDF and parameters on a integration code/data sheet, to aid in-sheet copying.
    /// </summary>
    /// <param name="udf">UDF formula to contain in array.</param>
    /// <param name="paramsColumnName">Column name for the parameters on the data sheet.</param>
    /// <param name="rowIndex">Associated row index for the parameters on the data sheet.</param>
    public static string[,] GetSnippetArray(this ExcelUDF udf, string paramsColumnName, int rowIndex)
    {
        ArgumentNullException.ThrowIfNull(udf);
        if (string.IsNullOrEmpty(paramsColumnName))
            throw new ArgumentException("Column name cannot be null or empty", nameof(paramsColumnName));
        // Worksheet rows are numbered from 1, so lower values cannot form a cell reference.
        if (rowIndex < 1)
            throw new ArgumentOutOfRangeException(nameof(rowIndex), "Row index must be 1 or greater");

        // See https://learn.microsoft.com/en-us/dotnet/csharp/advanced-topics/interop/multidimensional-arrays#general-array-initialization-rules
        // Steps 2-6
        var result = new string[udf.ExcelUdfParameters.Count + 1, 3];

        // Build the parameter list for the UDF.
        var param = new StringBuilder();
        param.Append($"={udf.UnicodeName.ToString(CultureInfo.CurrentCulture)}(");
        for (int i = 0; i < udf.ExcelUdfParameters.Count; i++)
        {
            // Parameter name
            result[i, 0] = udf.ExcelUdfParameters[i].UnicodeName;
            // Parameter description
            result[i, 2] = udf.ExcelUdfParameters[i].Description;

            if (i > 0)
                param.Append(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
            // The i-th parameter is referenced at row rowIndex + i, so parameters must sit in
            // consecutive rows of one column. With "B", 5 and two parameters, the en-US formula is
            // "=Name(B5,B6)".
            param.Append(paramsColumnName);
            param.Append(rowIndex + i);
        }
        param.Append(')');

        // UDF name, e.g. "Square"
        result[udf.ExcelUdfParameters.Count, 0] = udf.UnicodeName;
        // Udf function, e.g. "=Mimebex.Excel.Math.Square(B5)"
        result[udf.ExcelUdfParameters.Count, 1] = param.ToString();
        result[udf.ExcelUdfParameters.Count, 2] = udf.Description;

        return result;
    }
}
