using System.Collections.Generic;

namespace Mimebex.Excel.Operations;

/// <summary>
/// Read-only access to a workbook's VBA code through Excel's object model:
/// the standard modules, class modules and document-attached modules,
/// procedure source, and VBA-project references. Everything mutating through
/// VBA is outside this area.
/// </summary>
/// <remarks>
/// When <c>workbook</c> is <c>null</c> the implementation targets
/// the single open workbook and reports ambiguity when several are open.
/// </remarks>
public interface IVbaReader
{
    /// <summary>Information about the workbook's VBA project.</summary>
    VbaProjectInfo GetProjectInfo(string? workbook = null) => VbaProjectInfo.Unknown;

    /// <summary>
    /// Project-level presence: whether the workbook has a VBA project at all
    /// and, when it has one, whether something guards it. The calling
    /// convention above applies: with no workbook named this reads the single
    /// open workbook.
    /// </summary>
    /// <remarks>
    /// Null when the project cannot be read. A workbook without VBA is not a
    /// refusal, and reading one about its VBA must succeed.
    /// </remarks>
    VbaWorkbookInfo? GetWorkbookInfo(string? workbook = null) => null;

    /// <summary>
    /// Enumerates the workbook's VBA modules. Document-attached modules report
    /// <see cref="VbaModuleInfo.DocumentName"/>; non-document modules report
    /// <c>null</c>.
    /// </summary>
    IReadOnlyList<VbaModuleInfo> ListModules(string? workbook = null);

    /// <summary>
    /// Reads module source through the VBA object model. No SaveAs or file export
    /// is involved.
    /// </summary>
    VbaModuleResult ReadModule(VbaReadModuleRequest request);

    /// <summary>
    /// Reads one procedure by name.
    /// </summary>
    VbaProcedureResult ReadProcedure(VbaReadProcedureRequest request);

    /// <summary>Enumerates the workbook's VBA project references.</summary>
    IReadOnlyList<VbaReferenceInfo> ListReferences(string? workbook = null);
}
