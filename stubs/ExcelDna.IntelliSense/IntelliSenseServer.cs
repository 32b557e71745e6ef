// Stand-in for Excel-DNA IntelliSense (ExcelDna.IntelliSense.IntelliSenseServer), which no
// registry here serves. The real server shows function and argument tips in Excel's formula bar;
// Excel cannot run here, so there is no formula bar to attach to and installing does nothing.
namespace ExcelDna.IntelliSense;

public static class IntelliSenseServer
{
    public static void Install()
    {
    }
}
