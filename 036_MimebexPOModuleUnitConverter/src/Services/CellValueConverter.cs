using System.Globalization;

namespace Mimebex.PO.Module.UnitConverter.Services;

/// <summary>
/// Builds the values the Replace commands write back over the selected cells. The input may have
/// any lower bounds (Excel's arrays start at 1, a single cell's at 0); the result starts at 0 and
/// has the same size. Only numbers (doubles, as Excel hands them over) are converted; text, empty
/// cells, booleans and error codes are written back as they were.
/// </summary>
public static class CellValueConverter
{
    /// <summary>
    /// Each number becomes its value in <paramref name="toUnit"/>. Null, so the area is left
    /// unchanged, when the units are unknown or measure different quantities.
    /// </summary>
    public static object[,]? ConvertToNumbers(object[,] values, string fromUnit, string toUnit)
    {
        if (!CanConvert(fromUnit, toUnit)) return null;
        return Map(values, n => Mimebex.UnitsOfMeasure.UnitConverter.Conversion(n, fromUnit, toUnit));
    }

    /// <summary>
    /// Each number becomes a PO.UnitConverter formula on that number. A formula written through
    /// Range.Value is read in Excel's en-US syntax, so the separator is a comma and the number is
    /// in invariant form, whatever the user's locale. Null when the units don't convert.
    /// </summary>
    public static object[,]? ConvertToFormulas(object[,] values, string fromUnit, string toUnit)
    {
        if (!CanConvert(fromUnit, toUnit)) return null;
        return Map(values, n =>
            $"=PO.UnitConverter({n.ToString("R", CultureInfo.InvariantCulture)}, \"{fromUnit}\", \"{toUnit}\")");
    }

    private static bool CanConvert(string fromUnit, string toUnit)
    {
        var from = Mimebex.UnitsOfMeasure.UnitConverter.GetUnit(fromUnit);
        var to = Mimebex.UnitsOfMeasure.UnitConverter.GetUnit(toUnit);
        return from != null && to != null && from.GetTransformationTo(to) != null;
    }

    private static object[,] Map(object[,] values, Func<double, object> convert)
    {
        int rows = values.GetLength(0), cols = values.GetLength(1);
        int r0 = values.GetLowerBound(0), c0 = values.GetLowerBound(1);
        var result = new object[rows, cols];
        for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                object value = values[r0 + r, c0 + c];
                result[r, c] = value is double n ? convert(n) : value;
            }
        return result;
    }
}
