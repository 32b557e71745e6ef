/*
 * Two functions marked for the Misc category report what kind of arguments they were given, and
 * each runs its body through ExcelUdfWrapper.Wrap along with its own name.
 */
using Mimebex.PO.Aspects;
using System.Linq;
using System.Reflection;

namespace Mimebex.PO.Addin.Functions.Sandbox
{
    public static class UDFLibrarySandbox
    {
        [ExcelUDF(CategoryName = "Misc")]
        public static object FunctionWithParams(object parameter, params object[] paramsObjects)
        {
            return ExcelUdfWrapper.Wrap(() =>
            {
                // Strings are checked before doubles, so a call with one string and two numbers
                // reports only the string count of 1.
                if (paramsObjects.OfType<string>().Any())
                {
                    return "paramsObjects string count: " + paramsObjects.OfType<string>().Count();
                }

                if (paramsObjects.OfType<double>().Any())
                {
                    return "paramsObjects double count: " + paramsObjects.OfType<double>().Count();
                }

                return "Unknown Type";
            }, nameof(FunctionWithParams));
        }

        [ExcelUDF(CategoryName = "Misc")]
        public static object FunctionWithOptionalParameter(object parameter, object optional)
        {
            return ExcelUdfWrapper.Wrap(() =>
            {
                if (optional is double optionalArg)
                {
                    return "Double: " + optionalArg;
                }

                // A System.Reflection.Missing value is reported apart from a number; any other
                // value, such as a string, falls through to Unknown Type.
                if (optional is Missing)
                {
                    return "Missing";
                }

                return "Unknown Type";
            }, nameof(FunctionWithOptionalParameter));
        }
    }
}
