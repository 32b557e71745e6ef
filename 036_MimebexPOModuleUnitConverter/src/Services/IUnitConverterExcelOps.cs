/*
 * Contract for an editing check and replacing the selection through an array function.
 */
namespace Mimebex.PO.Module.UnitConverter.Services;

public interface IUnitConverterExcelOps
{
    bool IsExcelEditing();

    void ReplaceSelection(Func<object[,], object[,]> replaceFunc);
}
