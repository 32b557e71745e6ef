/*
 * Builds tables that turn exception types into Excel error values. BasicMap covers common .NET
 * argument and arithmetic exceptions, FullMap adds the unit and physics exceptions, and
 * InitializeErrorMappingHandler copies the full table into ErrorMappingHandler.ErrorMap.
 */
using ExcelDna.Integration;
using Mimebex.Engineering.Core.Exceptions;
using Mimebex.UnitsOfMeasure.Exceptions;
using Mimebex.XllExpress.Aspects.Handlers;

namespace Mimebex.PO.Addin;

public static class ExcelErrorMap
{
    public static Dictionary<Type, object> BasicMap()
    {
        return new Dictionary<Type, object>
        {
            { typeof(ArgumentNullException), ExcelError.ExcelErrorNull },
            { typeof(ArgumentOutOfRangeException), ExcelError.ExcelErrorValue },
            { typeof(FormatException), ExcelError.ExcelErrorValue },
            { typeof(DivideByZeroException), ExcelError.ExcelErrorDiv0 },
            { typeof(InvalidCastException), ExcelError.ExcelErrorValue },
            { typeof(ArgumentException), ExcelError.ExcelErrorValue }
        };
    }

    public static Dictionary<Type, object> FullMap()
    {
        var basic = BasicMap();
        // Dictionary.Add throws if the key is already present, so none of these three types may
        // also appear in BasicMap.
        basic.Add(typeof(IncompatibleUnitsException), ExcelError.ExcelErrorNA);
        basic.Add(typeof(InvalidUnitException), ExcelError.ExcelErrorValue);
        basic.Add(typeof(PhysicsConstraintException), ExcelError.ExcelErrorNum);

        return basic;
    }

    public static void InitializeErrorMappingHandler()
    {
        foreach ((Type? key, object? value) in FullMap())
        {
            // The indexer overwrites entries already in the handler's map instead of throwing.
            ErrorMappingHandler.ErrorMap[key] = value;
        }
    }
}
