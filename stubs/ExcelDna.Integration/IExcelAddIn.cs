// Stand-in for Excel-DNA (ExcelDna.Integration.IExcelAddIn), which no registry here serves.
// Excel cannot run here; a host program calls AutoOpen/AutoClose in Excel's place.
namespace ExcelDna.Integration;

public interface IExcelAddIn
{
    void AutoOpen();

    void AutoClose();
}
