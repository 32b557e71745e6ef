// Stand-in for Excel-DNA (ExcelDna.Integration.XlCall), which no registry here serves.
// Excel cannot run here: there is no Excel C API to call, so every call fails the way a refused
// Excel call fails, with an XlCallException, which the callers catch.
namespace ExcelDna.Integration;

public static class XlCall
{
    // Function numbers of the Excel C API (xlfCaller; xlSheetNm and xlCoerce carry the xlSpecial bit 0x4000).
    public const int xlfCaller = 89;
    internal const int xlCoerce = 0x4000 | 2;
    public const int xlSheetNm = 0x4000 | 5;

    public static object Excel(int xlFunction, params object[] parameters) =>
        throw new XlCallException($"Excel C API function {xlFunction} cannot be called: Excel is not running.");
}

public class XlCallException : Exception
{
    public XlCallException(string message)
        : base(message)
    {
    }
}
