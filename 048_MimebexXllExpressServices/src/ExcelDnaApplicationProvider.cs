/*
 * Returns Excel-DNA's running Excel application object, typed only as object, to callers of
 * IExcelApplicationProvider.
 */
using ExcelDna.Integration;
using Mimebex.XllExpress.Extensibility.Services;

namespace Mimebex.XllExpress.Services;

public sealed class ExcelDnaApplicationProvider : IExcelApplicationProvider
{
	public object GetApplication()
	{
		return ExcelDnaUtil.Application;
	}
}
