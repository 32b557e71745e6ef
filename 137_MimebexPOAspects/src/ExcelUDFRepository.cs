/*
 * Builds Excel function metadata for one type. The constructor scans its public static,
 * non-virtual methods that carry ExcelUDF, describes each one through ExcelUDF.GetFromMethodInfo,
 * and keeps the results in Functions for lookup by Excel name or unicode name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Mimebex.PO.Aspects
{
    public class ExcelUDFRepository
    {
        public List<ExcelUDF> Functions { get; }

        public ExcelUDFRepository(Type typeContainer)
        {
            Functions = new List<ExcelUDF>();
            LoadFromType(typeContainer);
        }

        private void LoadFromType(Type typeContainer)
        {
            // GetMethods() with no binding flags returns public methods only, so non-public
            // attributed methods are never loaded.
            var methods = typeContainer.GetMethods()
                .Where(m => m.IsStatic && !m.IsVirtual)
                .Where(method => Attribute.GetCustomAttributes(method, typeof(ExcelUDF), true).OfType<ExcelUDF>().FirstOrDefault() != null);
            foreach (MethodInfo method in methods)
            {
                var excelUdf = ExcelUDF.GetFromMethodInfo(method);
                if (excelUdf != null)
                {
                    Functions.Add(excelUdf);
                }
            }
        }

        public ExcelUDF GetFunctionByName(string functionName)
        {
            // Find returns the first match, or null if none matches, so with duplicate names the
            // earliest loaded wins.
            return Functions.Find(d => d.FunctionName == functionName);
        }

        public ExcelUDF GetFunctionByUnicodeName(string functionUnicodeName)
        {
            return Functions.Find(d => d.UnicodeName == functionUnicodeName);
        }
    }
}
