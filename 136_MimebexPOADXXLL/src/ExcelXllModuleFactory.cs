/*
 * Turns a flat list of ExcelUDF definitions into Add-in Express category descriptors, with one
 * category per distinct CategoryName, each holding function descriptors and their parameter
 * descriptors. The prefix helpers then change those descriptors in place by prepending a
 * dot-separated prefix. AddToContainer registers the finished tree. Since descriptors are changed
 * in place, prefixing before registering means the container holds the renamed objects, and
 * calling a prefix helper twice prepends the prefix twice.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mimebex.PO.Aspects;
using AddinExpress.MSO;

namespace Mimebex.PO.ADX.XLL
{
    public static class ExcelXllModuleFactory
    {
        /// <summary>
        /// Adds each category first, then its functions, then each function's parameters, so every
        /// node of the tree ends up as a separate component in the container.
        /// </summary>
        public static void AddToContainer(IEnumerable<ADXExcelFunctionCategory> adxExcelFunctionCategories, IContainer container)
        {
            foreach (var category in adxExcelFunctionCategories)
            {
                container.Add(category);
                foreach (ADXExcelFunctionDescriptor function in category.FunctionDescriptors)
                {
                    container.Add(function);
                    foreach (ADXExcelParameterDescriptor parameter in function.ParameterDescriptors)
                    {
                        container.Add(parameter);
                    }
                }
            }
        }

        public static void PrefixCategoryName(IEnumerable<ADXExcelFunctionCategory> adxExcelFunctionCategories, string prefix)
        {
            foreach (ADXExcelFunctionCategory adxExcelFunctionCategory in adxExcelFunctionCategories)
            {
                // Example: prefix "PO" and category "Math" give "PO.Math".
                adxExcelFunctionCategory.CategoryName = prefix + "." + adxExcelFunctionCategory.CategoryName;
            }
        }

        public static void PrefixFunctionName(IList<ADXExcelFunctionCategory> adxExcelFunctionCategories, string functionPrefix)
        {
            foreach (var category in adxExcelFunctionCategories)
            {
                foreach (ADXExcelFunctionDescriptor function in category.FunctionDescriptors)
                {
                    // Only UnicodeName gets the prefix, and FunctionName is left as it is; for
                    // example, "PO" and "SUM" give "PO.SUM".
                    function.UnicodeName = functionPrefix + "." + function.UnicodeName;
                }
            }
        }

        public static IList<ADXExcelFunctionCategory> GetAdxExcelFunctionCategories(IList<ExcelUDF> functions)
        {
            // Each distinct name makes a full pass over the functions list, and an empty list
            // gives an empty result.
            return functions.Select(f => f.CategoryName)
                .Distinct()
                .Select(category => GetAdxExcelFunctionCategory(functions, category)).ToList();
        }

        static ADXExcelFunctionCategory GetAdxExcelFunctionCategory(IEnumerable<ExcelUDF> functions, string categoryName)
        {
            // String equality here is case-sensitive, so "Math" and "math" end up in separate
            // categories, and functions whose CategoryName is null are grouped together.
            List<ExcelUDF> categoryFunctions = functions.Where(f => f.CategoryName == categoryName).Select(f=>f).ToList();
            var category = new ADXExcelFunctionCategory
            {
                CategoryName = categoryName
            };

            foreach (ADXExcelFunctionDescriptor functionDescriptor in categoryFunctions.Select(GetAdxExcelFunctionDescriptor))
            {
                category.FunctionDescriptors.Add(functionDescriptor);
            }
            return category;
        }

        static ADXExcelFunctionDescriptor GetAdxExcelFunctionDescriptor(ExcelUDF udfFunction)
        {
            var AdxFunction = new ADXExcelFunctionDescriptor
            {
                FunctionName = udfFunction.FunctionName,
                Description = udfFunction.Description,
                IsHidden = udfFunction.IsHidden,
                UnicodeName = udfFunction.UnicodeName,
                HelpTopicId = udfFunction.HelpTopicId,
                IsMacro = udfFunction.IsMacro,
                IsThreadSafe = udfFunction.IsThreadSafe,
                IsVolatile = udfFunction.IsVolatile
            };
            // A function with no parameters gets a descriptor whose ParameterDescriptors
            // collection is empty.
            if (udfFunction.ExcelUdfParameters.Count > 0)
            {
                foreach (ExcelUDFParameter parameter in udfFunction.ExcelUdfParameters)
                {
                    ADXExcelParameterDescriptor parameterDescriptor = GetAdxExcelParameterDescriptor(parameter);
                    AdxFunction.ParameterDescriptors.Add(parameterDescriptor);
                }
            }

            return AdxFunction;
        }

        static ADXExcelParameterDescriptor GetAdxExcelParameterDescriptor(ExcelUDFParameter parameter)
        {
            // Only these four parameter fields are copied.
            return new ADXExcelParameterDescriptor
            {
                AcceptAsArray = parameter.AcceptAsArray,
                Description = parameter.Description,
                ParameterName = parameter.ParameterName,
                UnicodeName = parameter.UnicodeName
            };
        }
    }
}
