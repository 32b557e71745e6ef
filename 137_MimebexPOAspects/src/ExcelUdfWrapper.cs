using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Mimebex.PO.Aspects
{
	public static class ExcelUdfWrapper
	{
		/// <summary>
		/// CallerMemberName fills in the calling method's name, so the log names the function
		/// without passing it explicitly.
		/// </summary>
		public static object Wrap(Func<object> udf, [CallerMemberName]string functionName = "")
		{
			Stopwatch executionTimer = new Stopwatch();
			executionTimer.Start();
			try
			{
				// The timer stops on both paths so the logged duration covers only the call
				// itself.
				var result = udf();
				executionTimer.Stop();
				Serilog.Log.Verbose("Excel UDF function: {FunctionName}, Result: {Result}, Duration: {Duration}", functionName, "Success", executionTimer.Elapsed.TotalMilliseconds);
				return result;
			}
			catch (Exception ex)
			{
				executionTimer.Stop();
				Serilog.Log.Verbose("Excel UDF function: {FunctionName}, Result: {Result}, Duration: {Duration}, ExMessage: {ExMessage}", functionName, "Failure", executionTimer.Elapsed.TotalMilliseconds, ex.Message);

                // Check if exception is mapped to Excel error, and return Excel error instead of exception
                var exceptionType = ex.GetType();
                // Derived exception types are not matched; only the exact runtime type is looked
                // up.
                if (ExcelErrorMapProvider.Current.ContainsKey(exceptionType))
                {
                    return ExcelErrorMapProvider.Current[exceptionType];
                }

				// Rethrow the exception so that ExcelDna can handle it
				throw;
			}
		}
	}
}
