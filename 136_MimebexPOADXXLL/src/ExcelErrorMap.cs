/*
 * Maps four .NET exception types to the Excel error values they stand for, so
 * ArgumentNullException has its own entry apart from its base ArgumentException, and each call
 * returns a new dictionary.
 */
using System;
using System.Collections.Generic;
using AddinExpress.MSO;

namespace Mimebex.PO.ADX.XLL
{

    public class ExcelErrorMap
    {
        public static Dictionary<Type, object> BasicMap()
        {
            return new Dictionary<Type, object>
            {
                {typeof(ArgumentNullException), ADXExcelError.xlerrNull},
                {typeof(DivideByZeroException), ADXExcelError.xlerrDiv0},
                {typeof(InvalidCastException), ADXExcelError.xlerrValue},
                {typeof(ArgumentException), ADXExcelError.xlerrValue},
            };
        }
    }
}
