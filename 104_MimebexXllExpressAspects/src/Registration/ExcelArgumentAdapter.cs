using System;
using System.Globalization;
using System.Reflection;
using Mimebex.Excel.Functions.Core;
using Mimebex.XllExpress.Extensibility.Functions;
using ExcelDnaReference = ExcelDna.Integration.ExcelReference;

namespace Mimebex.XllExpress.Aspects.Registration;

/// <summary>
/// Converts parameters and return values at the Excel boundary, so the function bodies stay pure.
/// </summary>
/// <remarks>
/// ExcelDNA already normalises ranges to <c>object?[,]</c> and blank cells to <c>ExcelEmpty</c>;
/// these helpers finish the job (null instead of ExcelEmpty, errors and missing values blanked) and
/// box vectors for spills.
/// </remarks>
public static class ExcelArgumentAdapter
{
    /// <summary>
    /// Normalize runs first, so a blank, missing or error argument reaches ArgumentCleaner as null.
    /// Such cells inside a range also become null.
    /// </summary>
    public static double[] ToDoubleArray(object? value) => ArgumentCleaner.ToDoubleArray(Normalize(value));

    public static double[,] ToMatrix(object? value) => ArgumentCleaner.ToMatrix(Normalize(value));

    public static string[] ToStringArray(object? value) => ArgumentCleaner.ToStringArray(Normalize(value));

    // Optional scalar parameters. An omitted argument arrives as ExcelEmpty and a defaulted one as
    // ExcelMissing; both mean "use the default", and ExcelEmpty also serves blank cells. An *error*
    // cell is refused instead: folding #N/A into the default would hide a missing input.
    public static double ToOptionalDouble(object? value, double fallback, string name)
    {
        // Omission is tested before RefuseError, so only a real error value throws. Blanks never
        // do.
        if (IsOmitted(value))
        {
            return fallback;
        }

        RefuseError(value, name);

        // Text is parsed with the invariant culture: "1.5" gives 1.5, but "1,5" throws. TRUE gives
        // 1. Other types go through Convert, which can throw for types it cannot convert.
        return value switch
        {
            double number => number,
            bool flag => flag ? 1d : 0d,
            string text when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed)
                => parsed,
            string text => throw new ArgumentException($"{name} must be a number; got '{text}'.", name),
            _ => Convert.ToDouble(value, CultureInfo.InvariantCulture),
        };
    }

    public static bool ToOptionalBool(object? value, bool fallback, string name)
    {
        if (IsOmitted(value))
        {
            return fallback;
        }

        RefuseError(value, name);

        // Any nonzero number is true, including 0.5. Text is trimmed and matched
        // case-insensitively against true and false, so " TRUE " passes but "1" as text throws.
        return value switch
        {
            bool flag => flag,
            double number => number != 0,
            string text when bool.TryParse(text.Trim(), out bool parsed) => parsed,
            _ => throw new ArgumentException($"{name} must be TRUE or FALSE; got '{value}'.", name),
        };
    }

    public static string ToOptionalString(object? value, string fallback, string name)
    {
        // An empty string takes the fallback here, whereas the numeric and boolean forms reject
        // it.
        if (IsOmitted(value) || value is string text && text.Length == 0)
        {
            return fallback;
        }

        RefuseError(value, name);

        // Invariant: a culture rewriting digits mid-calculation would change what the string names.
        return Convert.ToString(value, CultureInfo.InvariantCulture)!;
    }

    // "No value" in the three shapes Excel can speak it: absent, defaulted, or supplied-but-blank.
    private static bool IsOmitted(object? value) =>
        value is null or ExcelDna.Integration.ExcelEmpty or ExcelDna.Integration.ExcelMissing or Missing;

    private static void RefuseError(object? value, string name)
    {
        if (value is ExcelDna.Integration.ExcelError error)
        {
            throw new ArgumentException($"{name} is an error value ({error}); leave it blank to take its default.", name);
        }
    }

    /// <summary>
    /// Captures a parameter declared as an Excel <c>Range</c>, keeping the shape and the worksheet
    /// address the caller actually passed.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A cell reference hands over an <see cref="ExcelDnaReference"/>, whose current contents and
    /// sheet-qualified address are captured; a scalar or an array hands over a plain value, which
    /// carries no address.
    /// </para>
    /// <para>
    /// A scalar passed where multiple values were expected is treated as a 1x1 array.
    /// </para>
    /// <para>
    /// The address comes from <c>xlSheetNm</c> rather than the <c>Address</c> worksheet function.
    /// </para>
    /// </remarks>
    public static SheetRange ToSheetRange(object? value)
    {
        if (value is not ExcelDnaReference reference)
        {
            return new SheetRange(AsRange(value), (string?)null);
        }

        // GetValue reads the contents at this moment. A single cell yields a scalar, which AsRange
        // wraps as a 1x1 range.
        object? contents = reference.GetValue();
        return new SheetRange(AsRange(contents), RangeAddress(reference));
    }

    // A single value where an array was expected is a 1x1 range, as Excel treats it for the function.
    private static object?[,] AsRange(object? value) => value as object?[,] ?? new[,] { { value } };

    // The full A1:B2 address, or null when the sheet name cannot be read.
    private static string? RangeAddress(ExcelDnaReference reference)
    {
        try
        {
            if (ExcelDna.Integration.XlCall.Excel(ExcelDna.Integration.XlCall.xlSheetNm, reference) is not string sheet)
            {
                return null;
            }

            WorkbookAddress first = WorkbookAddress.FromSheetName(sheet, reference.RowFirst, reference.ColumnFirst);
            WorkbookAddress last = WorkbookAddress.FromSheetName(sheet, reference.RowLast, reference.ColumnLast);
            return first.Through(last).ToString();
        }
        catch (ExcelDna.Integration.XlCallException)
        {
            // A sheet deleted out from under a running calculation must not become a failure.
            return null;
        }
    }

    // Vectors are boxed as a spill: a single row for Horizontal, a single column otherwise.
    public static object?[,] ToSpill<T>(T[] values, SpillOrientation orientation) =>
        orientation == SpillOrientation.Horizontal
            ? ExcelSpillArray.ToRowArray(values)
            : ExcelSpillArray.ToColumnArray(values);

    private static object? Normalize(object? value)
    {
        if (IsBlank(value))
        {
            return null;
        }

        // Only rank-2 object arrays are cleaned element by element, into a new array. Anything
        // else, including a 1-D array, passes through as is.
        if (value is not object?[,] matrix)
        {
            return value;
        }

        int rows = matrix.GetLength(0);
        int columns = matrix.GetLength(1);
        object?[,] normalized = new object?[rows, columns];
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                normalized[r, c] = IsBlank(matrix[r, c]) ? null : matrix[r, c];
            }
        }

        return normalized;
    }

    /// <summary>
    /// Unlike IsOmitted, this counts error values as blank. Errors inside converted arrays
    /// therefore become null, while an error given to an optional scalar is refused.
    /// </summary>
    private static bool IsBlank(object? value) =>
        value is null or ExcelDna.Integration.ExcelEmpty or ExcelDna.Integration.ExcelError or ExcelDna.Integration.ExcelMissing
            or Missing;
}
