/*
 * Declares the workspace service contract as three interfaces (queries, cell writes, and
 * structure/object edits) that ISpreadsheetWorkspaceService combines into one. It also declares a
 * separate VBA writer contract and the enums that name the actions and formats used by requests.
 * Most methods take one request record and return a matching result record. Where a workbook
 * parameter is optional, it defaults to null.
 */
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

/// <summary>
/// The whole workspace service: reading, writing cells, and structure/object edits.
/// </summary>
public interface ISpreadsheetWorkspaceService : IWorkspaceQuery, IWorkspaceCellWriter, IWorkspaceStructureEditor
{
}

/// <summary>
/// The reading half of the service. ReadRanges takes raw range strings, not a request record. The
/// two image methods return rendered pictures rather than cell data.
/// </summary>
public interface IWorkspaceQuery
{
	WorkbookListResult ListWorkbooks();
	WorkbookOverview GetWorkbookOverview(string? workbook = null);
	ReadRangeResult ReadRange(ReadRangeRequest request);
	ReadRangesResult ReadRanges(string[] ranges, string? workbook = null);
	IReadOnlyList<NamedRange> ListNames(string? workbook = null);
	SearchResult Search(SearchRequest request);
	EvaluateResult Evaluate(EvaluateRequest request);
	TraceFormulaResult TraceFormula(TraceFormulaRequest request);
	SelectionInfo GetSelection(string? workbook = null);
	ListObjectsResult ListObjects(string? sheetName = null, string? workbook = null);
	ReadImageResult ReadRangeImage(string range, string? workbook = null);
	ReadImageResult ReadChartImage(string sheetName, string chartId, string? workbook = null);
}

/// <summary>
/// Cell-level edits. Each method pairs its own request type with its own result type.
/// </summary>
public interface IWorkspaceCellWriter
{
	WriteCellsResult WriteCells(WriteCellsRequest request);
	FillFormulaResult FillFormula(FillFormulaRequest request);
	FormatCellsResult FormatCells(FormatCellsRequest request);
	ClearRangeResult ClearRange(ClearRangeRequest request);
	ResizeResult Resize(ResizeRequest request);
}

/// <summary>
/// Sheet structure, defined names, notes, and charts or tables, each behind a single request-driven
/// method.
/// </summary>
public interface IWorkspaceStructureEditor
{
	ModifyStructureResult ModifyStructure(ModifyStructureRequest request);
	ManageNamesResult ManageNames(ManageNamesRequest request);
	ManageNoteResult ManageNote(ManageNoteRequest request);
	ModifyObjectResult ModifyObject(ModifyObjectRequest request);
}

/// <summary>
/// Not part of ISpreadsheetWorkspaceService; all eight module and reference edits return the same
/// VbaModuleResult.
/// </summary>
public interface IVbaWriter : IVbaReader
{
	VbaModuleResult CreateModule(VbaCreateModuleRequest request);
	VbaModuleResult WriteModule(VbaWriteModuleRequest request);
	VbaModuleResult InsertProcedure(VbaInsertProcedureRequest request);
	VbaModuleResult EditProcedure(VbaEditProcedureRequest request);
	VbaModuleResult DeleteModule(VbaDeleteModuleRequest request);
	VbaModuleResult DeleteProcedure(VbaDeleteProcedureRequest request);
	VbaModuleResult AddReference(VbaAddReferenceRequest request);
	VbaModuleResult RemoveReference(VbaRemoveReferenceRequest request);
}

public enum StructureAction
{
	InsertRows, DeleteRows, InsertColumns, DeleteColumns, AddSheet, RenameSheet, DeleteSheet,
	HideRows, UnhideRows, HideColumns, UnhideColumns, HideSheet, UnhideSheet, Freeze, Unfreeze,
}

public enum NameAction { Add, Update, Delete }
public enum NoteAction { Set, Get, Delete }
public enum SpreadsheetObjectType { Chart, Table }
public enum ObjectOperation { Create, Update, Delete }
public enum ClearType { Contents, Formats, All }
public enum RangeReadFormat { Compact, Csv, Detailed, Json }
public enum VbaFailureKind { CompileError, RuntimeError, Refused, Interrupted, Dialog, Stuck, Other }
