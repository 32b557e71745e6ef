#nullable enable

using Mimebex.Excel.Functions.Core;
using Mimebex.Numerics.RootFinding;
using Mimebex.UnitsOfMeasure;
using Mimebex.XllExpress.Aspects;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

/// <summary>
/// Unit conversion functions for use within Excel.
/// </summary>
public static class ConversionFunctions {
    /// <summary>
    /// Converts a value from one unit to another using unit conversion logic.
    /// </summary>
    /// <param name="UnitFrom">The unit to convert from.</param>
    /// <param name="UnitTo">The unit to convert to.</param>
    /// <param name="Value">The value to be converted.</param>
    /// <returns>The converted value in the target unit.</returns>
    [ExcelUDF(UnicodeName = "PO.UnitConverter", Description = "Converts value from one unit to another.")]
    [Memoized]
    public static double PoUnitConverter(
        [ExcelUDFParameter(UnicodeName = "value", Description = "Value to convert, expressed in unit_from.")] double Value,
        [ExcelUDFParameter(UnicodeName = "unit_from", Description = "Source unit for the input value.")] string UnitFrom,
        [ExcelUDFParameter(UnicodeName = "unit_to", Description = "Target unit for the result.")] string UnitTo) {
        // Being marked Memoized, this must stay free of side effects and depend only on its three
        // arguments. The unit names are not checked here, so any error for an unknown unit comes
        // from UnitConverter.
        return UnitConverter.ConvertFromTo(Value, UnitFrom, UnitTo);
    }
}
