/*
 * Exposes one workbook engine, held in _book, as request-and-result operations: reading and
 * writing cells, searching, evaluating and tracing formulas, changing sheet structure, managing
 * names, notes, tables and charts, and capturing images. Most public methods split a
 * sheet-qualified reference with ParseRangeReference, forward the call to _book, and turn any
 * exception into the result's Error text instead of throwing. ListNames instead returns an empty
 * list on failure. Chart listing and chart creation go through Describe, which reads each chart
 * range once to count points, judge the categories and build warnings. Deleting a name first
 * removes the LAMBDA parameter names that no other LAMBDA uses.
 */
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Naming;
using Mimebex.Excel.WorkbookEngine;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Mimebex.Excel.Operations;

/// <summary>
/// One instance implements all four service interfaces, so queries, cell writes and structure edits
/// all work through the same engine wrapper.
/// </summary>
public class SpreadsheetWorkspaceService : ISpreadsheetWorkspaceService, IWorkspaceQuery, IWorkspaceCellWriter, IWorkspaceStructureEditor
{
    /// <summary>
    /// Captures the word characters after each _xlpm. prefix in a formula. DeleteLambdaParamNames
    /// puts the prefix back to rebuild the full parameter name. The regex is compiled once and
    /// reused on every LAMBDA deletion.
    /// </summary>
    private static readonly Regex _xlpmParamRegex = new(@"_xlpm\.(\w+)", RegexOptions.Compiled);
    /// <summary>
    /// Every workbook operation goes through this one wrapper, so each call sees the workbook as
    /// the previous call left it.
    /// </summary>
    private readonly EngineSpreadsheet _book;
    /// <summary>
    /// Optional parser that returns the cell addresses a formula refers to. TraceFormula fills
    /// precedents and dependents only when it is set.
    /// </summary>
    private readonly Func<string, HashSet<string>>? _extractCellReferences;
    /// <summary>
    /// Optional. Every use goes through the null-conditional operator, so leaving it out turns
    /// logging off without any other change.
    /// </summary>
    private readonly ILogger<SpreadsheetWorkspaceService>? _logger;

    // The built-in style a new table takes when the caller names none: the one
    // Excel's own Insert table gives it.
    internal const string DefaultTableStyle = "TableStyleMedium2";
    // The most cells a chart range is read for when describing the chart.
    internal const int MaxDescribedCells = 50_000;

    /// <summary>
    /// The engine factory goes straight into EngineSpreadsheet. The other two arguments may be left
    /// out, which turns off reference tracing and logging respectively.
    /// </summary>
    public SpreadsheetWorkspaceService(
        IWorkbookEngineFactory engines,
        Func<string, HashSet<string>>? extractCellReferences = null,
        ILogger<SpreadsheetWorkspaceService>? logger = null)
    {
        _book = new EngineSpreadsheet(engines);
        _extractCellReferences = extractCellReferences;
        _logger = logger;
    }

    /// <summary>
    /// The active workbook is the first one listed with IsActive set. When none is set,
    /// ActiveWorkbook stays null but the full list is still returned.
    /// </summary>
    public WorkbookListResult ListWorkbooks()
    {
        try
        {
            var workbooks = _book.ListWorkbooks();
            var active = workbooks.FirstOrDefault(w => w.IsActive);
            return new WorkbookListResult
            {
                ActiveWorkbook = active?.Name,
                Workbooks = workbooks
            };
        }
        catch (Exception ex)
        {
            return new WorkbookListResult { Error = ex.Message };
        }
    }

    /// <summary>
    /// Sheets and names come from the requested workbook, or from the engine's default when it is
    /// null. Name and Path come from a separate listing: a given name is matched with ResolveBest,
    /// and otherwise the active workbook is taken. When nothing matches, Name and Path are null.
    /// </summary>
    public WorkbookOverview GetWorkbookOverview(string? workbook = null)
    {
        try
        {
            var sheets = _book.GetSheets(workbook);
            var names = NormalizeNames(_book.ListNames(workbook));
            var workbooks = _book.ListWorkbooks();
            var target = workbook != null
                ? WorkbookName.ResolveBest(workbooks, w => w.Name, workbook)
                : workbooks.FirstOrDefault(w => w.IsActive);
            _logger?.LogDebug("Workbook overview: {Name}, Sheets={SheetCount}, Names={NameCount}", target?.Name, sheets.Count, names.Count);
            return new WorkbookOverview
            {
                Name = target?.Name,
                Path = target?.Path,
                Sheets = sheets,
                NamedRanges = names
            };
        }
        catch (Exception ex)
        {
            return new WorkbookOverview { Error = ex.Message };
        }
    }

    /// <summary>
    /// The reference is split before the workbook check, so a malformed reference and an unknown
    /// workbook both end as an Error in the result rather than as an exception.
    /// </summary>
    public ReadRangeResult ReadRange(ReadRangeRequest request)
    {
        try
        {
            var (sheet, address) = ParseRangeReference(request.Range);
            var notFound = WorkbookNotFoundError(request.Workbook);
            if (notFound != null)
            {
                return new ReadRangeResult { Error = notFound };
            }
            var grid = _book.ReadGrid(sheet, address, request.Workbook);
            // The grid's address is rewritten in sheet-qualified form through
            // SheetQualifiedReference.Format, and the same text becomes Range. An empty address
            // leaves just the sheet name.
            var qualified = string.IsNullOrEmpty(grid.Address)
                ? grid.SheetName
                : SheetQualifiedReference.Format(grid.SheetName, grid.Address);
            grid = grid with { Address = qualified };
            return new ReadRangeResult
            {
                Range = qualified,
                SheetName = grid.SheetName,
                Grid = grid
            };
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Error reading range {Range}", request.Range);
            return new ReadRangeResult { Error = $"Invalid range '{request.Range}': {ex.Message}" };
        }
    }

    /// <summary>
    /// Parses ValuesJson as a JSON array of rows and pads the rows into a rectangle. Unless
    /// AllowOverwrite is set, it refuses to cover non-empty cells. It then writes the block in one
    /// call and reads it back through VerifyRange, so Success reflects that verification and not
    /// just the write.
    /// </summary>
    public WriteCellsResult WriteCells(WriteCellsRequest request)
    {
        try
        {
            var (sheet, address) = ParseRangeReference(request.StartCell);
            var notFound = WorkbookNotFoundError(request.Workbook);
            if (notFound != null)
            {
                return new WriteCellsResult { Error = notFound };
            }

            // Invalid JSON, or a null string, throws here. The catch reports it as 'Failed to
            // write'.
            var valuesElement = JsonSerializer.Deserialize<JsonElement>(request.ValuesJson);

            if (valuesElement.ValueKind != JsonValueKind.Array)
            {
                return new WriteCellsResult { Error = "values must be a JSON array of rows" };
            }

            var outer = new List<List<object?>>();
            foreach (var row in valuesElement.EnumerateArray())
            {
                var rowValues = new List<object?>();
                // A row that is not itself an array becomes a one-cell row. So [1,2] writes 1 and
                // 2 down one column, while [[1,2]] writes them across one row.
                if (row.ValueKind == JsonValueKind.Array)
                {
                    foreach (var cell in row.EnumerateArray())
                    {
                        rowValues.Add(ConvertJsonCell(cell));
                    }
                }
                else
                {
                    rowValues.Add(ConvertJsonCell(row));
                }
                outer.Add(rowValues);
            }

            // An empty array writes nothing and reports success, without checking for overwrites
            // or touching the workbook.
            if (outer.Count == 0)
            {
                return new WriteCellsResult { Success = true, CellsWritten = 0 };
            }

            var numRows = outer.Count;
            // The widest row sets the block width, and shorter rows are padded with null below.
            // Example: [[1,2,3],[4]] gives 2 rows by 3 columns, and the second row becomes 4,
            // null, null.
            var numCols = outer.Max(r => r.Count);

            foreach (var row in outer)
            {
                while (row.Count < numCols)
                {
                    row.Add(null);
                }
            }

            if (!request.AllowOverwrite)
            {
                // The occupancy check covers the whole padded rectangle, so cells that will
                // receive a padding null are checked too.
                var occupied = _book.FindOccupiedCells(sheet, address, numRows, numCols, request.Workbook);
                if (occupied.Cells.Count > 0)
                {
                    // When some occupied cells hold spilled values, the message names the spilling
                    // formulas, because writing over them breaks that formula. Only the first 10
                    // occupied addresses go back to the caller.
                    var detail = occupied.Spills.Count == 0
                        ? $"Target range contains {occupied.Cells.Count} non-empty cells. Set allow_overwrite=true to proceed."
                        : $"Target range contains {occupied.Cells.Count} non-empty cells, and some hold values spilled by {string.Join("; and by ", occupied.Spills)}. "
                          + "A spilled value can't be cleared on its own, and writing over it turns its formula into #SPILL!: write somewhere else, or move or clear that formula first. "
                          + "Set allow_overwrite=true only to replace what is there anyway.";
                    return new WriteCellsResult
                    {
                        Success = false,
                        Error = detail,
                        OccupiedCells = [.. occupied.Cells.Take(10)]
                    };
                }
            }

            // Build 2D array for efficient range write
            var values = new object?[numRows, numCols];
            for (var r = 0; r < numRows; r++)
            {
                for (var c = 0; c < numCols; c++)
                {
                    values[r, c] = outer[r][c];
                }
            }

            // Only non-null values are counted. In the example above, CellsWritten is 4 although
            // the block is 6 cells.
            var cellCount = outer.Sum(row => row.Count(v => v != null));
            _book.WriteRange(sheet, address, values, request.Workbook);
            // Reads the block back after the write. Any errors it returns make Success false,
            // while Range and CellsWritten are still filled in.
            var verificationErrors = _book.VerifyRange(sheet, address, numRows, numCols, request.Workbook);

            _logger?.LogDebug("WriteCells: {Address}, Rows={Rows}, Cols={Cols}, Errors={ErrorCount}",
                address, numRows, numCols, verificationErrors.Count);

            // With no sheet in StartCell, the reported range reads '(active)!' followed by the
            // address.
            return new WriteCellsResult
            {
                Success = verificationErrors.Count == 0,
                Range = $"{sheet ?? "(active)"}!{address}",
                CellsWritten = cellCount,
                Errors = verificationErrors
            };
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Error writing cells at {StartCell}", request.StartCell);
            return new WriteCellsResult { Error = $"Failed to write: {ex.Message}" };
        }
    }

    /// <summary>
    /// Names the engine uses internally — function IDs (<c>_xlfn.*</c>) and LAMBDA params
    /// (<c>_xlpm.*</c>) — are not user-visible and are left out of any listing.
    /// </summary>
    private static IReadOnlyList<NamedRange> NormalizeNames(IReadOnlyList<NamedRange> names)
    {
        // Names are sorted case-insensitively, so 'alpha' lists before 'Beta' whatever their case.
        return names
            .Where(n => !n.Name.StartsWith("_xlfn.", StringComparison.Ordinal)
                     && !n.Name.StartsWith("_xlpm.", StringComparison.Ordinal))
            .OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Maps a JSON value to the value handed to the engine. Whole numbers that fit in 64 bits
    /// become long and other numbers become double: 3 gives 3L and 3.5 gives 3.5d. A string gives
    /// its text, and an object or array nested inside a row gives its raw JSON text.
    /// </summary>
    private static object? ConvertJsonCell(JsonElement cell)
    {
        return cell.ValueKind switch
        {
            JsonValueKind.Null => null,
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Number => cell.TryGetInt64(out var l) ? l : cell.GetDouble(),
            _ => cell.ToString()
        };
    }

    /// <summary>
    /// Unlike the other queries, a failure is logged and gives an empty list, so from the result
    /// alone a failure and a workbook with no names look the same.
    /// </summary>
    public IReadOnlyList<NamedRange> ListNames(string? workbook = null)
    {
        try
        {
            return NormalizeNames(_book.ListNames(workbook));
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Error listing names");
            return [];
        }
    }

    /// <summary>
    /// Only CurrentSheet narrows the search. It takes the active sheet, or the first sheet when
    /// none is marked active. Every other scope passes a null sheet to the engine. TotalMatches is
    /// simply the number of matches the engine returned for this request.
    /// </summary>
    public SearchResult Search(SearchRequest request)
    {
        try
        {
            string? sheet = null;
            if (request.Scope == SearchScope.CurrentSheet)
            {
                var sheets = _book.GetSheets(request.Workbook);
                sheet = sheets.FirstOrDefault(s => s.IsActive)?.Name
                      ?? sheets.FirstOrDefault()?.Name;
            }

            var matches = _book.Search(request.Query, sheet, request.SearchIn, request.Workbook, request.MaxResults);
            return new SearchResult { Query = request.Query, Matches = matches, TotalMatches = matches.Count };
        }
        catch (Exception ex)
        {
            return new SearchResult { Query = request.Query, Error = ex.Message };
        }
    }

    /// <summary>
    /// The engine builds the whole result. Only failures are wrapped here, and they keep the
    /// formula so the caller can see which one failed.
    /// </summary>
    public EvaluateResult Evaluate(EvaluateRequest request)
    {
        try
        {
            return _book.Evaluate(request.Formula, request.Workbook);
        }
        catch (Exception ex)
        {
            return new EvaluateResult { Formula = request.Formula, Error = ex.Message };
        }
    }

    /// <summary>
    /// Reads the target cell, then works in the direction asked. Precedents come from reading each
    /// address the cell's formula names. Dependents come from scanning every formula cell of the
    /// sheet for a reference to the target. Both need _extractCellReferences; without it, the
    /// result holds only the cell's own formula and value.
    /// </summary>
    public TraceFormulaResult TraceFormula(TraceFormulaRequest request)
    {
        try
        {
            var (sheet, address) = ParseRangeReference(request.Cell);
            var read = _book.ReadRange(sheet, address, request.Workbook);
            var snap = read.Cells.FirstOrDefault();
            // A read that returns no cell ends with an error rather than an empty trace.
            if (snap == null) return new TraceFormulaResult { Cell = request.Cell, Error = "Cell is empty" };

            var result = new TraceFormulaResult
            {
                Cell = $"{read.SheetName}!{snap.Address}",
                Formula = snap.Formula,
                Value = snap.Value
            };

            if (request.Direction is TraceDirection.Precedents or TraceDirection.Both)
            {
                if (snap.Formula != null && _extractCellReferences != null)
                {
                    var refs = _extractCellReferences(snap.Formula);
                    var precedents = new List<CellInfo>();
                    // Addresses are ordered as text, so A10 comes before A2.
                    foreach (var refAddr in refs.OrderBy(r => r))
                    {
                        var refData = _book.ReadRange(sheet, refAddr, request.Workbook);
                        var refSnap = refData.Cells.FirstOrDefault();
                        precedents.Add(new CellInfo
                        {
                            Address = $"{read.SheetName}!{refAddr}",
                            Value = refSnap?.Value,
                            Formula = refSnap?.Formula
                        });
                    }
                    result = result with { Precedents = precedents };
                }
            }

            if (request.Direction is TraceDirection.Dependents or TraceDirection.Both)
            {
                if (_extractCellReferences != null)
                {
                    // A null address is passed, so the whole sheet's cells come back as the
                    // engine's ReadRange returns them. Each formula among them is parsed again
                    // with the extractor.
                    var sheetData = _book.ReadRange(sheet, null, request.Workbook);
                    var dependents = new List<CellInfo>();
                    // The target is upper-cased before the lookup, so a match depends on the
                    // extractor also returning upper-case addresses.
                    var targetAddress = snap.Address.ToUpperInvariant();

                    foreach (var cell in sheetData.Cells.Where(c => c.IsFormula))
                    {
                        var f = cell.Formula!;
                        var cellRefs = _extractCellReferences(f);
                        if (cellRefs.Contains(targetAddress))
                        {
                            dependents.Add(new CellInfo
                            {
                                Address = $"{read.SheetName}!{cell.Address}",
                                Value = cell.Value,
                                Formula = f
                            });
                        }
                    }
                    result = result with { Dependents = dependents };
                }
            }
            return result;
        }
        catch (Exception ex)
        {
            return new TraceFormulaResult { Cell = request.Cell, Error = ex.Message };
        }
    }

    /// <summary>
    /// Each action runs only when the fields it needs are present. Otherwise the inner switch turns
    /// the same action into a message naming the missing field. DeleteSheet, Freeze and Unfreeze
    /// have no guard here: DeleteSheet checks its own name, and the freeze pair fall back to
    /// defaults. An action listed in neither switch throws, and the catch reports it as 'Failed to'
    /// plus the action.
    /// </summary>
    public ModifyStructureResult ModifyStructure(ModifyStructureRequest request)
    {
        try
        {
            return request.Action switch
            {
                StructureAction.InsertRows when request.Position != null => InsertRows(request),
                StructureAction.DeleteRows when request.Position != null => DeleteRows(request),
                StructureAction.InsertColumns when request.Position != null => InsertColumns(request),
                StructureAction.DeleteColumns when request.Position != null => DeleteColumns(request),
                StructureAction.AddSheet when !string.IsNullOrEmpty(request.Name) => AddSheet(request),
                StructureAction.RenameSheet when !string.IsNullOrEmpty(request.SheetName) && !string.IsNullOrEmpty(request.Name) => RenameSheet(request),
                StructureAction.DeleteSheet => DeleteSheet(request),
                StructureAction.HideRows when request.Position != null => HideRows(request),
                StructureAction.UnhideRows when request.Position != null => UnhideRows(request),
                StructureAction.HideColumns when request.Position != null => HideColumns(request),
                StructureAction.UnhideColumns when request.Position != null => UnhideColumns(request),
                StructureAction.HideSheet when request.Name != null || request.SheetName != null => HideSheet(request),
                StructureAction.UnhideSheet when request.Name != null || request.SheetName != null => UnhideSheet(request),
                StructureAction.Freeze => Freeze(request),
                StructureAction.Unfreeze => Unfreeze(request),
                _ => request.Action switch
                {
                    StructureAction.InsertRows => new() { Error = "position is required for insert_rows" },
                    StructureAction.DeleteRows => new() { Error = "position is required for delete_rows" },
                    StructureAction.InsertColumns => new() { Error = "position is required for insert_columns" },
                    StructureAction.DeleteColumns => new() { Error = "position is required for delete_columns" },
                    StructureAction.AddSheet => new() { Error = "name is required for add_sheet" },
                    StructureAction.RenameSheet => new() { Error = "sheetName and name are required for rename_sheet" },
                    StructureAction.HideRows => new() { Error = "position is required for hide_rows" },
                    StructureAction.UnhideRows => new() { Error = "position is required for unhide_rows" },
                    StructureAction.HideColumns => new() { Error = "position is required for hide_columns" },
                    StructureAction.UnhideColumns => new() { Error = "position is required for unhide_columns" },
                    StructureAction.HideSheet => new() { Error = "name or sheetName is required for hide_sheet" },
                    StructureAction.UnhideSheet => new() { Error = "name or sheetName is required for unhide_sheet" },
                    _ => throw new ArgumentOutOfRangeException(nameof(request), request.Action, "Unhandled structure action.")
                }
            };
        }
        catch (Exception ex)
        {
            return new ModifyStructureResult { Error = $"Failed to {request.Action}: {ex.Message}" };
        }
    }

    /// <summary>
    /// Position is known to be non-null because ModifyStructure checked it. Count goes to the
    /// engine as given, and the message describes the new rows as placed after row Position.
    /// </summary>
    private ModifyStructureResult InsertRows(ModifyStructureRequest request)
    {
        _book.InsertRows(request.SheetName, request.Position!.Value, request.Count, request.Workbook);
        return new ModifyStructureResult
        {
            Success = true,
            Message = $"Inserted {request.Count} row(s) after row {request.Position}"
        };
    }

    /// <summary>
    /// Count rows are removed starting at row Position itself, not after it.
    /// </summary>
    private ModifyStructureResult DeleteRows(ModifyStructureRequest request)
    {
        _book.DeleteRows(request.SheetName, request.Position!.Value, request.Count, request.Workbook);
        return new ModifyStructureResult
        {
            Success = true,
            Message = $"Deleted {request.Count} row(s) starting at row {request.Position}"
        };
    }

    /// <summary>
    /// Same shape as InsertRows, with column numbers in place of row numbers.
    /// </summary>
    private ModifyStructureResult InsertColumns(ModifyStructureRequest request)
    {
        _book.InsertColumns(request.SheetName, request.Position!.Value, request.Count, request.Workbook);
        return new ModifyStructureResult
        {
            Success = true,
            Message = $"Inserted {request.Count} column(s) after column {request.Position}"
        };
    }

    private ModifyStructureResult DeleteColumns(ModifyStructureRequest request)
    {
        _book.DeleteColumns(request.SheetName, request.Position!.Value, request.Count, request.Workbook);
        return new ModifyStructureResult
        {
            Success = true,
            Message = $"Deleted {request.Count} column(s) starting at column {request.Position}"
        };
    }

    /// <summary>
    /// Name is already known to be non-empty from the guard in ModifyStructure.
    /// </summary>
    private ModifyStructureResult AddSheet(ModifyStructureRequest request)
    {
        _book.AddSheet(request.Name!, request.Workbook);
        return new ModifyStructureResult { Success = true, Message = $"Added sheet '{request.Name}'" };
    }

    private ModifyStructureResult RenameSheet(ModifyStructureRequest request)
    {
        _book.RenameSheet(request.SheetName!, request.Name!, request.Workbook);
        return new ModifyStructureResult
        {
            Success = true,
            Message = $"Renamed sheet '{request.SheetName}' to '{request.Name}'"
        };
    }

    /// <summary>
    /// Name wins over SheetName when both are set. This method does its own empty check because
    /// ModifyStructure lets delete_sheet through without a guard.
    /// </summary>
    private ModifyStructureResult DeleteSheet(ModifyStructureRequest request)
    {
        var name = request.Name ?? request.SheetName;
        if (string.IsNullOrEmpty(name))
        {
            return new ModifyStructureResult { Error = "name or sheetName is required for delete_sheet" };
        }
        _book.DeleteSheet(name, request.Workbook);
        return new ModifyStructureResult { Success = true, Message = $"Deleted sheet '{name}'" };
    }

    /// <summary>
    /// Hides Count rows starting at row Position, the same span that DeleteRows would remove.
    /// </summary>
    private ModifyStructureResult HideRows(ModifyStructureRequest request)
    {
        _book.HideRows(request.SheetName, request.Position!.Value, request.Count, request.Workbook);
        return new() { Success = true, Message = $"Hidden {request.Count} row(s) starting at row {request.Position}" };
    }

    private ModifyStructureResult UnhideRows(ModifyStructureRequest request)
    {
        _book.UnhideRows(request.SheetName, request.Position!.Value, request.Count, request.Workbook);
        return new() { Success = true, Message = $"Unhidden {request.Count} row(s) starting at row {request.Position}" };
    }

    private ModifyStructureResult HideColumns(ModifyStructureRequest request)
    {
        _book.HideColumns(request.SheetName, request.Position!.Value, request.Count, request.Workbook);
        return new() { Success = true, Message = $"Hidden {request.Count} column(s) starting at column {request.Position}" };
    }

    private ModifyStructureResult UnhideColumns(ModifyStructureRequest request)
    {
        _book.UnhideColumns(request.SheetName, request.Position!.Value, request.Count, request.Workbook);
        return new() { Success = true, Message = $"Unhidden {request.Count} column(s) starting at column {request.Position}" };
    }

    /// <summary>
    /// ModifyStructure only checks for null here. Name is preferred, so an empty Name is refused
    /// even when SheetName is set.
    /// </summary>
    private ModifyStructureResult HideSheet(ModifyStructureRequest request)
    {
        var name = request.Name ?? request.SheetName;
        if (string.IsNullOrEmpty(name))
        {
            return new() { Error = "name or sheetName is required for hide_sheet" };
        }
        _book.HideSheet(name, request.Workbook);
        return new() { Success = true, Message = $"Hidden sheet '{name}'" };
    }

    private ModifyStructureResult UnhideSheet(ModifyStructureRequest request)
    {
        var name = request.Name ?? request.SheetName;
        if (string.IsNullOrEmpty(name))
        {
            return new() { Error = "name or sheetName is required for unhide_sheet" };
        }
        _book.UnhideSheet(name, request.Workbook);
        return new() { Success = true, Message = $"Unhidden sheet '{name}'" };
    }

    /// <summary>
    /// Position gives the rows to freeze and defaults to 1. Count becomes the frozen columns only
    /// when it is above 1. Examples: Position 3 with Count 2 freezes 3 rows and 2 columns, and no
    /// Position with Count 4 freezes 1 row and 4 columns.
    /// </summary>
    private ModifyStructureResult Freeze(ModifyStructureRequest request)
    {
        var rows = request.Position ?? 1;
        var cols = request.Count > 1 ? request.Count : 0; // Count==1 defaults to rows-only freeze
        _book.FreezePanes(request.SheetName, rows, cols, request.Workbook);
        return new() { Success = true, Message = $"Frozen {rows} row(s) and {cols} column(s)" };
    }

    /// <summary>
    /// Needs only the sheet, which may be null and is passed on as it is.
    /// </summary>
    private ModifyStructureResult Unfreeze(ModifyStructureRequest request)
    {
        _book.UnfreezePanes(request.SheetName, request.Workbook);
        return new() { Success = true, Message = "Unfrozen panes" };
    }

    /// <summary>
    /// The sheet comes only from SourceCell; any sheet written on FillRange is dropped. So the fill
    /// always happens on the source cell's sheet.
    /// </summary>
    public FillFormulaResult FillFormula(FillFormulaRequest request)
    {
        try
        {
            var (sheetName, sourceCell) = ParseRangeReference(request.SourceCell);
            var (_, fillRange) = ParseRangeReference(request.FillRange);

            _book.FillFormula(sheetName, sourceCell, fillRange, request.Workbook);

            return new FillFormulaResult
            {
                Success = true,
                Message = $"Filled formula from {request.SourceCell} across {request.FillRange}"
            };
        }
        catch (Exception ex)
        {
            return new FillFormulaResult { Error = $"Failed to fill formula: {ex.Message}" };
        }
    }

    /// <summary>
    /// Format is handed to the engine unchanged. Success means only that the engine did not throw.
    /// </summary>
    public FormatCellsResult FormatCells(FormatCellsRequest request)
    {
        try
        {
            var (sheetName, range) = ParseRangeReference(request.Range);

            _book.FormatCells(sheetName, range, request.Format, request.Workbook);

            return new FormatCellsResult
            {
                Success = true,
                Message = $"Formatted {request.Range}"
            };
        }
        catch (Exception ex)
        {
            return new FormatCellsResult { Error = $"Failed to format cells: {ex.Message}" };
        }
    }

    /// <summary>
    /// The when clause covers both Add and Update, so either one without RefersTo falls through to
    /// the next arm's error. Delete needs nothing beyond Name.
    /// </summary>
    public ManageNamesResult ManageNames(ManageNamesRequest request)
    {
        try
        {
            return request.Action switch
            {
                NameAction.Add or NameAction.Update when !string.IsNullOrEmpty(request.RefersTo) =>
                    ManageNameAdd(request),
                NameAction.Add or NameAction.Update =>
                    new() { Error = "refersTo is required for add/update" },
                NameAction.Delete => ManageNameDelete(request),
                _ => throw new ArgumentOutOfRangeException(nameof(request), request.Action, "Unhandled name action.")
            };
        }
        catch (Exception ex)
        {
            return new ManageNamesResult { Error = $"Failed to {request.Action} name: {ex.Message}" };
        }
    }

    /// <summary>
    /// Add and Update both end in this one AddName call, with no separate update path.
    /// </summary>
    private ManageNamesResult ManageNameAdd(ManageNamesRequest request)
    {
        _book.AddName(request.Name, request.RefersTo!, request.Workbook, null);
        return new ManageNamesResult
        {
            Success = true,
            Message = $"Name '{request.Name}' set to '{request.RefersTo}'"
        };
    }

    private ManageNamesResult ManageNameDelete(ManageNamesRequest request)
    {
        // Deleting a LAMBDA name leaves its _xlpm.* parameter names behind, so they are
        // deleted first.
        var lambdaParamsDeleted = DeleteLambdaParamNames(request.Name, request.Workbook);
        // Runs after the sweep because the sweep finds the parent's formula in the name listing,
        // which no longer holds it once this call removes the name. A failed sweep returns 0 and
        // never blocks this delete.
        _book.DeleteName(request.Name, request.Workbook);
        var msg = lambdaParamsDeleted > 0
            ? $"Deleted name '{request.Name}' and {lambdaParamsDeleted} LAMBDA parameter name(s)"
            : $"Deleted name '{request.Name}'";
        return new ManageNamesResult { Success = true, Message = msg };
    }

    /// <summary>
    /// When deleting a name whose formula is a <c>_xlfn.LAMBDA</c>, also delete the
    /// LAMBDA parameter names (<c>_xlpm.xxx</c>) its formula uses.
    /// <para>
    /// Parameters that the formula of another LAMBDA name also uses are kept. Each
    /// remaining one is deleted on its own, and one that can't be deleted is skipped.
    /// Returns how many were deleted.
    /// </para>
    /// </summary>
    private int DeleteLambdaParamNames(string name, string? workbook)
    {
        // Any failure while listing or matching is logged and counted as zero deletions, so it
        // never stops the parent name from being deleted.
        try
        {
            var allNames = _book.ListNames(workbook);
            var parent = allNames.FirstOrDefault(n =>
                n.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

            // Only a name whose formula text contains _xlfn.LAMBDA is swept. The name itself is
            // matched case-insensitively.
            if (parent is null || !parent.RefersTo.Contains("_xlfn.LAMBDA"))
            {
                return 0;
            }

            // Every distinct _xlpm.xxx token in the LAMBDA's formula.
            var lambdaParamIds = _xlpmParamRegex.Matches(parent.RefersTo)
                .Select(m => "_xlpm." + m.Groups[1].Value)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            // The formulas of the other LAMBDA names, which may use the same parameters.
            var otherLambdaFormulas = allNames
                .Where(n => !n.Name.Equals(name, StringComparison.OrdinalIgnoreCase)
                         && n.RefersTo.Contains("_xlfn.LAMBDA"))
                .Select(n => n.RefersTo)
                .ToList();

            // A parameter is kept by a substring test, so _xlpm.a counts as used by another
            // formula that holds _xlpm.ab. Example: the parent uses _xlpm.x and _xlpm.y, and
            // another LAMBDA uses _xlpm.y, so only _xlpm.x is deleted.
            var orphans = lambdaParamIds
                .Where(p => !otherLambdaFormulas.Any(f => f.Contains(p, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            var deleted = 0;
            foreach (var orphan in orphans)
            {
                try
                {
                    _book.DeleteName(orphan, workbook);
                    deleted++;
                }
                catch
                {
                    // A parameter name that can't be deleted is left as it is.
                }
            }

            if (deleted > 0)
            {
                _logger?.LogInformation("Cascade-deleted {Count} LAMBDA parameter names for '{Name}'", deleted, name);
            }
            return deleted;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to cascade-delete LAMBDA parameters for '{Name}'", name);
            return 0;
        }
    }

    /// <summary>
    /// The engine builds the selection. A failure is returned as an Error instead of being thrown.
    /// </summary>
    public SelectionInfo GetSelection(string? workbook = null)
    {
        try
        {
            return _book.GetSelection(workbook);
        }
        catch (Exception ex)
        {
            return new SelectionInfo { Error = ex.Message };
        }
    }

    /// <summary>
    /// Kept lists the formulas whose spilled values stayed in place, and ClearedOthers says whether
    /// anything else in the range was cleared. Together they choose between an error, plain
    /// success, or success with an exception clause.
    /// </summary>
    public ClearRangeResult ClearRange(ClearRangeRequest request)
    {
        try
        {
            var (sheet, address) = ParseRangeReference(request.Range);
            var outcome = _book.ClearRange(sheet, address, request.Type, request.Workbook);
            var kept = string.Join("; and by ", outcome.Kept);

            // A cell a spill holds can't be cleared on its own: when the range held nothing
            // else, the clear reports that instead of success.
            if (outcome.Kept.Count > 0 && !outcome.ClearedOthers)
            {
                return new ClearRangeResult
                {
                    Error = $"Cleared nothing: {request.Range} holds only values spilled by {kept}. Only that formula can remove them: "
                          + "clear or move it, or write somewhere else."
                };
            }

            // The clearing type appears in the message as its enum member name, lower-cased.
            var spilled = outcome.Kept.Count == 0 ? "" : $", except the values spilled by {kept}, which stay until that formula is cleared or moved";
            return new ClearRangeResult
            {
                Success = true,
                Message = $"Cleared {request.Type.ToString().ToLowerInvariant()} in {request.Range}{spilled}"
            };
        }
        catch (Exception ex)
        {
            return new ClearRangeResult { Error = $"Failed to clear range: {ex.Message}" };
        }
    }

    /// <summary>
    /// Column with width and row with height are independent pairs: either or both may apply in one
    /// call, and a pair with one half missing is ignored. If the row fails after the column was
    /// set, the column change stays in place but only the error is returned.
    /// </summary>
    public ResizeResult Resize(ResizeRequest request)
    {
        try
        {
            var messages = new List<string>();

            if (request.Column != null && request.Width != null)
            {
                _book.SetColumnWidth(request.SheetName, request.Column.Value, request.Width.Value, request.Workbook);
                messages.Add($"Column {request.Column} width set to {request.Width}");
            }

            if (request.Row != null && request.Height != null)
            {
                _book.SetRowHeight(request.SheetName, request.Row.Value, request.Height.Value, request.Workbook);
                messages.Add($"Row {request.Row} height set to {request.Height}");
            }

            if (messages.Count == 0)
            {
                return new ResizeResult { Error = "Specify column+width and/or row+height" };
            }

            return new ResizeResult { Success = true, Message = string.Join("; ", messages) };
        }
        catch (Exception ex)
        {
            return new ResizeResult { Error = $"Failed to resize: {ex.Message}" };
        }
    }

    /// <summary>
    /// Id is trimmed, and a blank one counts as absent. Create may go without it, while Update and
    /// Delete need it, and Update also needs a style.
    /// </summary>
    private ModifyObjectResult ModifyTable(ModifyObjectRequest request)
    {
        var id = string.IsNullOrWhiteSpace(request.Id) ? null : request.Id.Trim();
        return request.Operation switch
        {
            ObjectOperation.Create => CreateTable(request, id),
            ObjectOperation.Update => id == null
                ? new() { Error = "id (the table's name) is required for update" }
                : string.IsNullOrWhiteSpace(request.Style)
                    ? new() { Error = "style is what a table's update changes, e.g. 'TableStyleMedium2'." }
                    : UpdateTable(request, id),
            ObjectOperation.Delete => id == null
                ? new() { Error = "id (the table's name) is required for delete" }
                : DeleteTable(request, id),
            _ => throw new ArgumentOutOfRangeException(nameof(request), request.Operation, "Unhandled object operation.")
        };
    }

    /// <summary>
    /// The style is normalised first, so 'medium9' is applied as TableStyleMedium9. The reply
    /// reports the style the engine says the table now has.
    /// </summary>
    private ModifyObjectResult UpdateTable(ModifyObjectRequest request, string id)
    {
        var style = TableStyleName(request.Style!);
        if (style == null)
        {
            return new() { Error = UnknownTableStyle(request.Style) };
        }
        var table = _book.UpdateTable(request.SheetName, id, style, request.Workbook);
        return new() { Success = true, Id = table.Name, Message = $"Table '{table.Name}' is now styled {table.Style}.", Table = table };
    }

    private ModifyObjectResult DeleteTable(ModifyObjectRequest request, string id)
    {
        // Only the table goes; the cells and their data stay where they are.
        _book.UnlistTable(request.SheetName, id, request.Workbook);
        return new() { Success = true, Message = $"Table '{id}' is a plain range again; its data stays." };
    }

    /// <summary>
    /// The tables a sheet holds, or none when there is nothing to read them from: asking for
    /// a sheet that isn't there must not sink a listing of the ones that are.
    /// </summary>
    private IReadOnlyList<TableSnapshot> TablesOn(string? sheetName, string? workbook)
    {
        // Only SpreadsheetTargetNotFoundException escapes from here, and ListObjects then reports
        // it as a failure of the whole listing. Any other failure is logged and treated as a sheet
        // with no tables.
        try
        {
            return _book.ListTables(sheetName, workbook);
        }
        catch (Exception ex) when (ex is not SpreadsheetTargetNotFoundException)
        {
            _logger?.LogDebug(ex, "Could not list the tables of {Sheet}", sheetName);
            return [];
        }
    }

    // One of Excel's built-in table styles: Light1..Light21, Medium1..Medium28,
    // Dark1..Dark11. `TableStyleMedium2` and `medium2` are the same style; anything
    // else gives null.
    internal static string? TableStyleName(string? style)
    {
        // The TableStyle prefix is optional and case is ignored. The family is re-cased and the
        // number printed without leading zeros. Examples: ' medium2 ' gives TableStyleMedium2 and
        // 'DARK05' gives TableStyleDark5, while 'Light22' and 'Medium0' give null. Null or blank
        // input matches nothing.
        var match = Regex.Match(style?.Trim() ?? "", @"^(?:TableStyle)?(Light|Medium|Dark)(\d{1,2})$", RegexOptions.IgnoreCase);
        if (!match.Success)
        {
            return null;
        }
        var family = char.ToUpperInvariant(match.Groups[1].Value[0]) + match.Groups[1].Value[1..].ToLowerInvariant();
        var number = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
        var largest = family switch { "Light" => 21, "Medium" => 28, _ => 11 };
        return number < 1 || number > largest ? null : $"TableStyle{family}{number}";
    }

    /// <summary>
    /// The same guidance text serves both table creation and table update.
    /// </summary>
    private static string UnknownTableStyle(string? style) =>
        $"Unknown table style '{style}'. Use one of Excel's built-in styles: "
        + "TableStyleLight1–21, TableStyleMedium1–28 or TableStyleDark1–11, e.g. TableStyleMedium2.";

    /// <summary>
    /// Looks the new chart up by Id on the sheet it was added to and describes it. Any failure
    /// gives null, so a chart that was created is not reported as a failed creation.
    /// </summary>
    private ChartSnapshot? DescribeCreated(string id, string? sheetName, string? workbook)
    {
        try
        {
            var chart = _book.ListCharts(sheetName, workbook).FirstOrDefault(c => c.Id == id);
            return chart == null ? null : Describe(chart, sheetName, workbook);
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Could not read back chart {Id}", id);
            return null;
        }
    }

    /// <summary>
    /// The chart with what its series and categories hold and the warnings over them, or
    /// the chart as it is when its ranges can't be read.
    /// </summary>
    private ChartSnapshot Describe(ChartSnapshot chart, string? sheetName, string? workbook)
    {
        // A series keeps its own snapshot when its values range can't be read. Categories come
        // from the first series that names a non-blank categories range, so the other series'
        // categories feed only the per-series mismatch warning.
        try
        {
            var read = new Dictionary<string, Described?>(StringComparer.OrdinalIgnoreCase);
            // Series, categories and warnings all ask for the same ranges: each is read once.
            Described? ReadOnce(string? range) => range == null
                ? null
                : read.TryGetValue(range, out var known) ? known : read[range] = ReadDescribed(range, sheetName, workbook);
            var series = chart.Series.Select(s => ReadOnce(s.Values) is { } described ? Counted(s, described) : s).ToList();
            var first = chart.Series.Select(s => s.Categories).FirstOrDefault(c => !string.IsNullOrWhiteSpace(c));
            var categories = ReadOnce(first) is { } categoriesAt ? DescribeCategories(first!, categoriesAt) : null;
            var warnings = ChartWarnings(chart.Series, series, first, categories, ReadOnce);
            return chart with { Series = series, Categories = categories, Warnings = [.. warnings] };
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Could not describe chart {Id}", chart.Id);
            return chart;
        }
    }

    /// <summary>The series with a count of each kind of value its range holds.</summary>
    private static ChartSeriesSnapshot Counted(ChartSeriesSnapshot series, Described values)
    {
        // Numbers includes zeros, so Zeros is a part of Numbers, not counted beside it. Points is
        // the counted size from ReadDescribed, which can exceed the number of values read when a
        // long line was cut.
        var kinds = values.Values.Select(Classify).ToList();
        return series with
        {
            Points = values.Count,
            Numbers = kinds.Count(k => k is CellKind.Number or CellKind.Zero),
            Zeros = kinds.Count(k => k == CellKind.Zero),
            Dates = kinds.Count(k => k == CellKind.Date),
            Text = kinds.Count(k => k == CellKind.Text),
            Errors = kinds.Count(k => k == CellKind.Error),
            Empty = kinds.Count(k => k == CellKind.Empty)
        };
    }

    /// <summary>
    /// The span the categories live in, and the shape of what they hold — enough for a
    /// client to notice when the wrong column has been picked up.
    /// </summary>
    private static ChartCategoriesSnapshot DescribeCategories(string range, Described described)
    {
        // Empty cells are dropped before the kind is judged. All dates give 'dates', all numbers
        // or zeros give 'numbers', and anything else, including a mix or no values at all, gives
        // 'text'. The count stays the range's own, empties included, while first and last are the
        // first and last filled values.
        var points = described.Values.Where(v => Classify(v) != CellKind.Empty).ToList();
        var kinds = points.Select(Classify).Distinct().ToList();
        var kind = kinds.Count > 0 && kinds.All(k => k == CellKind.Date)
            ? "dates"
            : kinds.Count > 0 && kinds.All(k => k is CellKind.Number or CellKind.Zero) ? "numbers" : "text";
        return new(range, kind, described.Count, CellValueFormatter.Format(points.FirstOrDefault()), CellValueFormatter.Format(points.LastOrDefault()));
    }

    /// <summary>
    /// The values a chart range holds, or null when it names another workbook, isn't a
    /// block of cells, can't be read, or is a block wider than one line and larger than
    /// <see cref="MaxDescribedCells"/>. A single line is read up to that many cells.
    /// </summary>
    private SpreadsheetWorkspaceService.Described? ReadDescribed(string range, string? sheetName, string? workbook)
    {
        try
        {
            // A sheet part containing '[' is refused before anything is read.
            var (sheet, address) = ParseRangeReference(range);
            if (sheet?.Contains('[') == true || Line.Parse(address) is not { } line)
            {
                return null;
            }
            // A line, meaning one row or one column, is always read, cut short if needed. A block
            // is read whole or not at all. Examples: A1:A60000 reads A1:A50000, B2:D20000 spans
            // 59,997 cells and gives null, and B2:D100 is read whole and counts as 99.
            var tall = line.Rows == 1 || line.Columns == 1;
            if (!tall && line.Count > MaxDescribedCells)
            {
                return null;
            }
            // A single line longer than the limit is cut to its first MaxDescribedCells cells.
            var read = !tall || line.Count <= MaxDescribedCells ? line : new Line(line.Start, line.Columns == 1
                ? line.Start.Offset(MaxDescribedCells - 1, 0)
                : line.Start.Offset(0, MaxDescribedCells - 1));
            // A range with no sheet of its own is read from the chart's sheet.
            var sheetOrActive = sheet ?? sheetName;
            var cells = _book.GetRangeValues(sheetOrActive, read.Address, workbook)?.Cast<object?>().ToList();
            // A line counts all its cells; a block counts its longer side.
            return cells == null ? null : new Described(tall ? line.Count : Math.Max(line.Rows, line.Columns), cells);
        }
        catch (Exception ex)
        {
            _logger?.LogDebug(ex, "Could not read chart range {Range}", range);
            return null;
        }
    }

    /// <summary>
    /// What is wrong with a chart's data: series that are empty, only errors, only dates,
    /// all zero or hold text; series whose point count differs from their categories; and
    /// charts with no series, no categories, empty categories or a single category.
    /// </summary>
    private static IEnumerable<string> ChartWarnings(
        IReadOnlyList<ChartSeriesSnapshot> engine, IReadOnlyList<ChartSeriesSnapshot> series,
        string? categoriesRange, ChartCategoriesSnapshot? categories,
        Func<string?, Described?> read)
    {
        // engine holds the series as reported, and series holds the counted copies built from them
        // in the same order, so index i names one series in both. A series whose values can't be
        // read is skipped, since no counts were taken for it.
        for (var i = 0; i < series.Count; i++)
        {
            if (series[i].Values is not { } over || read(over) is not { } values)
            {
                continue;
            }
            // Empty cells are left out of the checks. With Points 10 and Empty 10 the series is
            // empty, and with 6 filled cells that are all dates it holds dates. Only the first of
            // these four checks that fits is reported.
            var points = series[i].Points - series[i].Empty;
            var where = $"Series '{series[i].Name}' ({over})";
            if (points <= 0)
            {
                yield return where + " is empty.";
            }
            else if (series[i].Errors == points)
            {
                yield return where + " holds only error values, which draw nothing.";
            }
            else if (series[i].Dates == points)
            {
                yield return where + " holds dates: they belong on the category axis, as categories, not as a series.";
            }
            else if (series[i].Zeros == points)
            {
                yield return where + " is all zero.";
            }
            // Text is reported in addition to any of those, since it can sit beside real numbers.
            if (series[i].Text > 0)
            {
                yield return $"{where} holds text in {series[i].Text} of {series[i].Points} cells (numbers stored as text too), which the chart plots as zero or leaves out.";
            }
            // The categories this series itself names, as the engine reports them.
            var counted = read(engine[i].Categories);
            // Compares with the counted size of the series' own categories range. A series over 12
            // rows with categories over 11 rows gets a warning.
            if (counted is not null && counted.Count != series[i].Points)
            {
                yield return $"{where} has {series[i].Points} points but {counted.Count} categories ({engine[i].Categories}).";
            }
        }
        if (series.Count == 0)
        {
            yield return "The chart has no series: nothing is plotted.";
        }
        else if (categoriesRange == null)
        {
            yield return "The chart has no categories: its points are plotted against 1, 2, 3, ….";
        }
        else
        {
            // Empty categories end the warnings at that point, so a single empty category is not
            // also reported as a single category.
            if (categories != null && read(categoriesRange) is { } shown && shown.Filled == 0)
            {
                yield return $"The categories ({categoriesRange}) are empty.";
                yield break;
            }
            if (categories is { Count: 1 })
            {
                yield return $"The category axis has a single category ({categories.First}).";
            }
        }
    }

    /// <summary>
    /// The order of the arms matters. Booleans count as text, and an int inside the listed band is
    /// an error before the general numeric arm sees ints. A TimeSpan counts by its length in days.
    /// An unknown type whose name contains 'Error' is an error, and any other unknown type is text.
    /// </summary>
    private static CellKind Classify(object? value) => value switch
    {
        null => CellKind.Empty,
        string => CellKind.Text,
        DateTime => CellKind.Date,
        bool => CellKind.Text,
        int i when i is >= -2146826300 and <= -2146826200 => CellKind.Error,
        double d => d == 0d ? CellKind.Zero : CellKind.Number,
        float or decimal or long or int or short or byte => Convert.ToDouble(value, CultureInfo.InvariantCulture) == 0d ? CellKind.Zero : CellKind.Number,
        TimeSpan t => Convert.ToDouble(t.TotalDays, CultureInfo.InvariantCulture) == 0d ? CellKind.Zero : CellKind.Number,
        _ => value.GetType().Name.Contains("Error", StringComparison.Ordinal) ? CellKind.Error : CellKind.Text
    };

    /// <summary>
    /// Each chart is described, which reads its ranges. Describe handles its own failures, so one
    /// unreadable chart does not stop the listing, but a failure to list the charts does.
    /// </summary>
    public ListObjectsResult ListObjects(string? sheetName = null, string? workbook = null)
    {
        try
        {
            var charts = _book.ListCharts(sheetName, workbook)
                .Select(c => Describe(c, sheetName, workbook))
                .ToList();
            return new ListObjectsResult
            {
                Charts = charts,
                Tables = TablesOn(sheetName, workbook)
            };
        }
        catch (Exception ex)
        {
            return new ListObjectsResult { Error = $"Failed to list objects: {ex.Message}" };
        }
    }

    /// <summary>
    /// Tables go to ModifyTable. Every other object type is handled as a chart.
    /// </summary>
    public ModifyObjectResult ModifyObject(ModifyObjectRequest request)
    {
        try
        {
            if (request.ObjectType == SpreadsheetObjectType.Table)
            {
                return ModifyTable(request);
            }
            return request.Operation switch
            {
                ObjectOperation.Create => CreateChart(request),
                ObjectOperation.Update => string.IsNullOrEmpty(request.Id)
                    ? new ModifyObjectResult { Error = "id is required for update" }
                    : UpdateChart(request),
                ObjectOperation.Delete => string.IsNullOrEmpty(request.Id)
                    ? new ModifyObjectResult { Error = "id is required for delete" }
                    : DeleteChart(request),
                _ => throw new ArgumentOutOfRangeException(nameof(request), request.Operation, "Unhandled object operation.")
            };
        }
        catch (Exception ex)
        {
            return new ModifyObjectResult { Error = $"Failed to {request.Operation} {request.ObjectType}: {ex.Message}" };
        }
    }

    /// <summary>
    /// Title and ChartType are passed as given, nulls included. What a null field means is left to
    /// the engine.
    /// </summary>
    private ModifyObjectResult UpdateChart(ModifyObjectRequest request)
    {
        var update = new ChartUpdate { Title = request.Title, ChartType = request.ChartType };
        _book.UpdateChart(request.SheetName, request.Id!, update, request.Workbook);
        return new ModifyObjectResult { Success = true, Message = $"Updated chart '{request.Id}'" };
    }

    private ModifyObjectResult DeleteChart(ModifyObjectRequest request)
    {
        _book.DeleteChart(request.SheetName, request.Id!, request.Workbook);
        return new ModifyObjectResult { Success = true, Message = $"Deleted chart '{request.Id}'" };
    }

    /// <summary>
    /// Checks run in this order: a source range is given, its sheet agrees with SheetName, it has
    /// at least two rows for the header plus data, any given name is valid, and the style is known.
    /// Example: 'Production!A1:F73' with no SheetName makes a table over A1:F73 on Production,
    /// while 'A1:F1' is refused as a single row.
    /// </summary>
    private ModifyObjectResult CreateTable(ModifyObjectRequest request, string? id)
    {
        if (string.IsNullOrWhiteSpace(request.SourceRange))
        {
            return new() { Error = "sourceRange is required to create a table: the range to turn into one, its header row included, e.g. 'Production!A1:F73'." };
        }
        var (sheet, range) = ParseRangeReference(request.SourceRange!);
        if (sheet != null && request.SheetName != null && !string.Equals(sheet, request.SheetName, StringComparison.OrdinalIgnoreCase))
        {
            return new() { Error = $"sourceRange is on sheet '{sheet}' but sheetName is '{request.SheetName}'." };
        }
        if (Line.Parse(range) is not { } area || area.Rows < 2)
        {
            return new() { Error = $"'{request.SourceRange}' can't be a table: give its header row and at least one row of data, e.g. 'A1:F73'." };
        }
        if (id != null && !ExcelDefinedName.IsValid(id, out var reason))
        {
            return new() { Error = $"'{id}' can't name a table: {reason}." };
        }
        var style = TableStyleName(request.Style ?? DefaultTableStyle);
        if (style == null)
        {
            return new() { Error = UnknownTableStyle(request.Style) };
        }
        // The sheet named in the range wins, and SheetName applies only to an unqualified range.
        // The table's name and range in the message come from the engine.
        var on = sheet ?? request.SheetName;
        var table = _book.AddTable(on, new TableDefinition(range, id, style), request.Workbook);
        var where = string.IsNullOrEmpty(on) ? "" : $" on sheet '{on}'";
        return new()
        {
            Success = true,
            Id = table.Name,
            Message = $"Created table '{table.Name}' over {table.Range}{where}, styled {table.Style}. "
                + $"Refer to its columns as {table.Name}[Column].",
            Table = table
        };
    }

    /// <summary>
    /// A chart is made either from one SourceRange block or from Series ranges with optional
    /// Categories. The checks refuse a missing chart type, both forms at once, Categories without
    /// Series, and neither form.
    /// </summary>
    private ModifyObjectResult CreateChart(ModifyObjectRequest request)
    {
        if (request.ChartType == null)
        {
            return new() { Error = "chartType is required for create" };
        }
        // A chart is given either as one block or as a set of series ranges, not both.
        var chosen = request.Series is { Count: > 0 };
        if (chosen && !string.IsNullOrEmpty(request.SourceRange))
        {
            return new() { Error = "Give either series (with categories) or sourceRange, not both." };
        }
        if (!chosen && !string.IsNullOrEmpty(request.Categories))
        {
            return new() { Error = "categories goes with series; a sourceRange block takes its categories from its first column." };
        }
        if (!chosen && string.IsNullOrEmpty(request.SourceRange))
        {
            return new() { Error = "sourceRange or series is required for create" };
        }
        // For a SourceRange chart, the default tuple leaves series, categories and sheet null with
        // nothing rejected, and SheetName places the chart. For a series chart, the sheet that the
        // ranges agree on places it.
        var (series, cats, sheet, rejected) = chosen ? ChosenSeries(request) : default;
        if (rejected != null)
        {
            return new() { Error = rejected };
        }
        var on = chosen ? sheet : request.SheetName;
        var definition = new ChartDefinition
        {
            ChartType = request.ChartType.Value,
            SourceRange = chosen ? null : request.SourceRange,
            Series = chosen ? series : null,
            CategoryRange = cats,
            Title = request.Title,
            Anchor = request.Anchor,
            EndAnchor = request.EndAnchor
        };
        var outcome = _book.AddChart(on, definition, request.Workbook);
        // The new chart is read back and described, and its first warning goes into the message.
        // Example: three warnings give '; check it:' followed by the first one and '(2 more in
        // chart.warnings)'.
        var described = DescribeCreated(outcome.Id, on, request.Workbook);
        var where = string.IsNullOrEmpty(on) ? "" : $" on sheet '{on}'";
        var warnings = described?.Warnings is { Count: > 0 } w
            ? $"; check it: {w[0]}{(w.Count > 1 ? $" ({w.Count - 1} more in chart.warnings)" : "")}"
            : "";
        return new() { Success = true, Id = outcome.Id, Message = $"Created chart '{outcome.Id}'{where}{warnings}", Chart = described };
    }

    /// <summary>
    /// The series and categories the caller gave as ranges, checked to be single lines on one
    /// sheet, over the same rows or columns. When every series starts at a header, the header
    /// names the series and the values start below or beside it; a categories range that
    /// runs along the series loses its first cell the same way.
    /// </summary>
    private (IReadOnlyList<ChartSeriesDefinition> Series, string? Categories, string? Sheet, string? Rejected)
        ChosenSeries(ModifyObjectRequest request)
    {
        // Every range is split into sheet and address. The sheets named by the series, the
        // categories and SheetName must come to at most one, compared case-insensitively. That
        // sheet, or null when none is named, is where everything is read.
        var lines = request.Series!.Select(ParseRangeReference).ToList();
        var categoriesRange = string.IsNullOrWhiteSpace(request.Categories) ? ((string?)null, (string?)null) : ParseRangeReference(request.Categories!);
        var claimed = lines.Select(p => p.Item1).Append(categoriesRange.Item1).Append(request.SheetName)
            .Where(s => !string.IsNullOrWhiteSpace(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (claimed.Count > 1)
        {
            return (Array.Empty<ChartSeriesDefinition>(), null, null,
                $"The series and categories must be on the chart's sheet, and these name {string.Join(", ", claimed.Select(s => $"'{s}'"))}.");
        }
        var sheet = claimed.SingleOrDefault();
        var values = new List<(Line Line, string? Label)>();
        for (var i = 0; i < lines.Count; i++)
        {
            if (Line.Of(lines[i].Item2) is not { } line)
            {
                return (Array.Empty<ChartSeriesDefinition>(), null, null, $"Series {i + 1} ({request.Series![i]}): {NotALine(lines[i].Item2)}");
            }
            // Each series' first cell is read, so its value can decide whether the series starts
            // at a header.
            values.Add((line, _book.ReadRange(sheet, line.Start.ToA1(), request.Workbook).Cells.FirstOrDefault()?.Value));
        }
        // Every series starts at a header, or none does.
        var labelled = values.Count(l => IsHeader(l.Label));
        if (labelled > 0 && labelled < values.Count)
        {
            return (Array.Empty<ChartSeriesDefinition>(), null, null,
                "Some series start at a header and some don't: give them all from their header row, or all from their first value.");
        }
        var parsed = new List<ChartSeriesDefinition>();
        var binding = new List<Line>();
        for (var i = 0; i < values.Count; i++)
        {
            var (line, label) = values[i];
            // With headers, a one-cell series would have no values left after its header.
            if (labelled > 0 && line.Count == 1)
            {
                return (Array.Empty<ChartSeriesDefinition>(), null, null,
                    $"Series {i + 1} ({request.Series![i]}) holds only its header, '{label}'.");
            }
            // Headed series bind from their second cell and take the header as their name, while
            // unheaded ones are named 'Series n'. Example: B1:B73 headed 'Sales' binds B2:B73
            // named Sales.
            binding.Add(labelled > 0 ? line.Rest : line);
            parsed.Add(new() { Name = labelled > 0 ? label : $"Series {i + 1}", ValuesRange = binding[i].Address });
        }
        var down = values[0].Line.Columns == 1;     // down its column, or across its row
        int Along(Line l) => down ? l.Start.Row : l.Start.Column;
        var reach = down ? "rows" : "columns";
        // Every bound series must start on the same row (going down) or the same column (going
        // across) as the first, and have as many cells. The first series always matches itself, so
        // mismatch > 0 means a later series differs. Orientation comes from the first series
        // alone, and a one-cell series counts as going down.
        var mismatch = binding.FindIndex(v => Along(v) != Along(binding[0]) || v.Count != binding[0].Count);
        if (mismatch > 0)
        {
            return (Array.Empty<ChartSeriesDefinition>(), null, null,
                $"Series '{parsed[0].Name}' covers {binding[0].Address} but '{parsed[mismatch].Name}' covers {binding[mismatch].Address}; give series over the same {reach}.");
        }
        string? cats = null;
        if (categoriesRange.Item2 is { } range)
        {
            if (Line.Of(range) is not { } at)
            {
                return (Array.Empty<ChartSeriesDefinition>(), null, null, $"Categories ({request.Categories}): {NotALine(range)}");
            }
            // Categories that start where the headed series start lose their first cell too.
            var cut = labelled > 0 && Along(at) == Along(values[0].Line) && at.Count > 1 ? at.Rest : at;
            // Example: headed B1:B73 with categories A1:A73 cuts the categories to A2:A73.
            // Categories given as A2:A73 start on a different row, so they are kept as they are
            // and still match.
            if (Along(cut) != Along(binding[0]) || cut.Count != binding[0].Count)
            {
                return (Array.Empty<ChartSeriesDefinition>(), null, null,
                    $"Series '{parsed[0].Name}' covers {binding[0].Address} but the categories cover {cut.Address}; give ranges over the same {reach}.");
            }
            cats = cut.Address;
        }
        return (parsed, cats, sheet, null);
    }

    /// <summary>
    /// Called when Line.Of refused an address. A block with more than one row and more than one
    /// column gets its size, e.g. 'B2:D10' is 9 rows by 3 columns. Anything that doesn't parse gets
    /// the not-a-range text.
    /// </summary>
    private static string NotALine(string address) => Line.Parse(address) is not { Rows: > 1, Columns: > 1 }
        ? $"'{address}' is not a range of cells like C1:C73 (whole columns, names and table references aren't taken here)."
        : $"'{address}' is {Line.Parse(address)!.Value.Rows} rows by {Line.Parse(address)!.Value.Columns} columns; a series is one column or one row.";

    /// <summary>A label is text; a number, a date or an error a value.</summary>
    private static bool IsHeader(string? value) =>
        !string.IsNullOrWhiteSpace(value) && !value.StartsWith('#')
        && !double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _)
        && !DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    /// <summary>
    /// The cell reference is split once and shared by all three actions. Set needs non-empty text.
    /// </summary>
    public ManageNoteResult ManageNote(ManageNoteRequest request)
    {
        try
        {
            var (sheet, address) = ParseRangeReference(request.Cell);
            return request.Action switch
            {
                NoteAction.Set when !string.IsNullOrEmpty(request.Text) => SetNote(request, sheet, address),
                NoteAction.Set => new() { Error = "text is required for set" },
                NoteAction.Get => GetNote(request, sheet, address),
                NoteAction.Delete => DeleteNote(request, sheet, address),
                _ => throw new ArgumentOutOfRangeException(nameof(request), request.Action, "Unhandled note action.")
            };
        }
        catch (Exception ex)
        {
            return new ManageNoteResult { Error = $"Failed to {request.Action} note: {ex.Message}" };
        }
    }

    private ManageNoteResult SetNote(ManageNoteRequest request, string? sheet, string address)
    {
        _book.SetNote(sheet, address, request.Text!, request.Workbook);
        return new() { Success = true, Message = $"Note set on {request.Cell}" };
    }

    /// <summary>
    /// A cell with no note is still a success, with NoteText null and '(no note)' as the message.
    /// </summary>
    private ManageNoteResult GetNote(ManageNoteRequest request, string? sheet, string address)
    {
        var text = _book.GetNote(sheet, address, request.Workbook);
        return new() { Success = true, Message = text ?? "(no note)", NoteText = text };
    }

    private ManageNoteResult DeleteNote(ManageNoteRequest request, string? sheet, string address)
    {
        _book.DeleteNote(sheet, address, request.Workbook);
        return new() { Success = true, Message = $"Note deleted from {request.Cell}" };
    }

    /// <summary>
    /// A null capture from the engine becomes an error with hints. The image bytes are returned
    /// base64-encoded.
    /// </summary>
    public ReadImageResult ReadRangeImage(string range, string? workbook = null)
    {
        try
        {
            var (sheet, address) = ParseRangeReference(range);
            var png = _book.ReadRangeImage(sheet, address, workbook);
            return png == null
                ? new ReadImageResult { Error = "Could not capture the range as an image. A headless backend can't render images; in Excel, the range may be too large to capture as a picture — try a smaller range (about 30 rows or fewer)." }
                : new ReadImageResult { ImageBase64 = Convert.ToBase64String(png) };
        }
        catch (Exception ex)
        {
            return new ReadImageResult { Error = $"Failed to capture range image: {ex.Message}" };
        }
    }

    /// <summary>
    /// A not-found exception keeps its own message, without a prefix, so the caller sees which
    /// target was missing. A null export gets its own message.
    /// </summary>
    public ReadImageResult ReadChartImage(string? sheetName, string chartId, string? workbook = null)
    {
        try
        {
            var png = _book.ReadChartImage(sheetName, chartId, workbook);
            return png == null
                ? new ReadImageResult { Error = $"Chart '{chartId}' is there, but it couldn't be exported as an image: either this backend is headless and can't render charts, or Excel's export of the chart failed." }
                : new ReadImageResult { ImageBase64 = Convert.ToBase64String(png) };
        }
        catch (SpreadsheetTargetNotFoundException ex)
        {
            return new ReadImageResult { Error = ex.Message };
        }
        catch (Exception ex)
        {
            return new ReadImageResult { Error = $"Failed to export chart image: {ex.Message}" };
        }
    }

    /// <summary>
    /// Reads each range through ReadRange in order and stops at the first error. It then returns
    /// only that error and none of the grids already read. Grid is set whenever ReadRange reports
    /// no error.
    /// </summary>
    public ReadRangesResult ReadRanges(string[] ranges, string? workbook = null)
    {
        try
        {
            var results = new List<RangeData>(ranges.Length);
            foreach (var range in ranges)
            {
                var result = ReadRange(new ReadRangeRequest { Range = range, Workbook = workbook });
                if (result.Error != null)
                {
                    return new ReadRangesResult { Error = result.Error };
                }
                results.Add(result.Grid!);
            }
            return new ReadRangesResult { Ranges = results };
        }
        catch (Exception ex)
        {
            return new ReadRangesResult { Error = $"Failed to read ranges: {ex.Message}" };
        }
    }

    /// <summary>
    /// A null or empty name means the default workbook and needs no check. Otherwise the name must
    /// resolve against the open workbooks, and the error message lists their names.
    /// </summary>
    private string? WorkbookNotFoundError(string? workbook)
    {
        if (string.IsNullOrEmpty(workbook))
        {
            return null;
        }
        var available = _book.ListWorkbooks();
        return WorkbookResolver.Resolve(available, workbook) != null
            ? null
            : SpreadsheetTargetNotFoundException.WorkbookMessage(workbook, available.Select(w => w.Name));
    }

    /// <summary>
    /// The values read from a chart range, and the number of points the range counts as.
    /// </summary>
    private sealed record Described(int Count, IReadOnlyList<object?> Values)
    {
        /// <summary>
        /// Counts the values that Classify does not call empty. ChartWarnings uses it to spot
        /// categories that are empty.
        /// </summary>
        public int Filled => Values.Count(v => Classify(v) != CellKind.Empty);
    }

    /// <summary>
    /// A block of cells between two corners, top left and bottom right.
    /// </summary>
    private readonly record struct Line(CellAddress Start, CellAddress End)
    {
        /// <summary>
        /// After Parse, Start is the top-left corner, so these sizes are at least 1. Example: A1:C3
        /// gives 3 rows and 3 columns.
        /// </summary>
        public int Rows => End.Row - Start.Row + 1;

        public int Columns => End.Column - Start.Column + 1;

        /// <summary>The cells the block spans.</summary>
        public int Count => Rows * Columns;

        /// <summary>The block as its two corners, e.g. A1:C3.</summary>
        public string Address => Start.ToA1() + ":" + End.ToA1();

        /// <summary>Everything after its first line down, or after its first column across.</summary>
        public Line Rest => new(Rows > 1 ? Start.Offset(1, 0) : Start.Offset(0, 1), End);

        /// <summary>Any block of cells, as written, in whatever order its corners are given.</summary>
        public static Line? Parse(string address)
        {
            // Dollar signs are stripped, and a lone cell is both corners: 'C5' gives C5:C5 and
            // '$C$3:A1' gives A1:C3. More than one colon, or a corner that isn't an A1 cell, gives
            // null.
            var corners = address.Replace("$", "").Split(':');
            if (corners.Length > 2 || !CellAddress.TryParse(corners[0], out var first) || !CellAddress.TryParse(corners[^1], out var second))
            {
                return null;
            }
            // CellAddress takes the column first and then the row here.
            return new(new(Math.Min(first.Column, second.Column), Math.Min(first.Row, second.Row)),
                new(Math.Max(first.Column, second.Column), Math.Max(first.Row, second.Row)));
        }

        /// <summary>The block, when it is a single column or a single row.</summary>
        public static Line? Of(string address) => Parse(address) is { } line && (line.Rows == 1 || line.Columns == 1) ? line : null;
    }

    // What a cell holds, as a chart would plot it: a number stored as text is text,
    // an empty cell is nothing, and an error value is an error.
    private enum CellKind
    {
        Empty,
        Number,
        /// <summary>
        /// Kept apart from Number so that all-zero series can be warned about. Counted adds zeros
        /// back into Numbers.
        /// </summary>
        Zero,
        /// <summary>
        /// Only DateTime values land here; a TimeSpan counts as a number.
        /// </summary>
        Date,
        Text,
        Error
    }

    /// <summary>
    /// Item1 is the sheet and Item2 the address. Callers treat a null sheet as leaving the choice
    /// of sheet to a request field or to the engine.
    /// </summary>
    private static System.ValueTuple<string, string> ParseRangeReference(string reference) =>
        SheetQualifiedReference.Split(reference);
}
