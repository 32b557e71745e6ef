using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Mimebex.Excel.Core;
using Mimebex.Excel.Core.Snapshots;
using Mimebex.Excel.WorkbookEngine;

namespace Mimebex.Excel.Operations;

/// <summary>
/// Recreates an <see cref="ExcelStateSnapshot"/> inside a workbook.
/// </summary>
/// <remarks>
/// Writing goes through the shared <see cref="EngineSpreadsheet"/>.
/// <para>
/// Sheets are written before the names, whatever order the snapshot lists them in, so a name
/// finds the sheet it refers to.
/// </para>
/// <para>
/// Lambdas are installed before either, because a formula written next to one must find it.
/// </para>
/// </remarks>
public sealed class ExcelStateSnapshotApplier
{
    private readonly EngineSpreadsheet _book;
    private readonly Func<LambdaDefinition, LambdaScope, bool>? _installLambda;
    private readonly ILogger _logger;

    /// <param name="installLambda">
    /// Installs a lambda at workbook scope. <c>null</c> to add a lambda as a defined name like
    /// any other.
    /// </param>
    public ExcelStateSnapshotApplier(
        IWorkbookEngineFactory engines,
        Func<LambdaDefinition, LambdaScope, bool>? installLambda,
        ILogger logger)
    {
        _book = new(engines);
        _installLambda = installLambda;
        _logger = logger;
    }

    /// <summary>
    /// Null snapshot throws. Errors from adding sheets or writing cells are not caught, so they end
    /// the apply with the earlier parts already in the workbook; tables, validations, print
    /// settings, charts, array formulas and conditional formats are caught and logged one at a
    /// time.
    /// </summary>
    public SnapshotApplication Apply(ExcelStateSnapshot snapshot, string? workbook = null)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        List<string> addedNames = [];
        List<string> landedSheets = [];
        NameOutcomes outcomes = new();

        // Lambdas first, before anything that might calculate.
        foreach (var name in snapshot.Names.Where(n => n.IsLambda))
            if (_installLambda is null ? Install(name, workbook, outcomes) : InstallLambda(name, outcomes))
                addedNames.Add(name.Name);

        // Built once from every sheet's tables, so a formula on an early sheet that refers to a
        // table on a later sheet is also held back. Null when the snapshot has no tables, and then
        // nothing is held.
        Regex? tableReference = TableReference(snapshot);
        List<(string Sheet, CellState Cell)> held = [];

        foreach (var state in snapshot.Sheets)
        {
            // The landed name can differ from the captured one. landedSheets gets exactly one
            // entry per snapshot sheet, in the same order, which the two loops below rely on when
            // they index both lists with the same i.
            string sheet = AddSheet(state.Name, workbook);
            landedSheets.Add(sheet);

            WriteCells(sheet, state, workbook, tableReference, held);
            AddTables(sheet, state, workbook);
            ApplyFormats(sheet, state, workbook);
            ApplySizing(sheet, state, workbook);
            ApplyValidations(sheet, state, workbook);
            ApplyPageSetup(sheet, state, workbook);
            AddCharts(sheet, state, workbook);
        }

        // Formulas that refer to a table are written once the tables exist.
        WriteHeld(held, workbook);

        foreach (var name in snapshot.Names.Where(n => !n.IsLambda))
        {
            // A captured name can no longer land where it was recorded when its sheet had to
            // land under another name.
            if (Install(Requalify(name, snapshot, landedSheets), workbook, outcomes))
                addedNames.Add(name.Name);
        }

        // The total counts every captured name, lambdas included, not only the ones that landed.
        outcomes.Report(_logger, snapshot.Names.Count);

        // Legacy array formulas are entered after everything else.
        for (int i = 0; i < snapshot.Sheets.Count; i++)
            EnterLegacyArrays(landedSheets[i], snapshot.Sheets[i], workbook);

        // Conditional formats last of all.
        for (int i = 0; i < snapshot.Sheets.Count; i++)
            ApplyConditionalFormats(landedSheets[i], snapshot.Sheets[i], workbook);

        _logger.LogInformation("Applied snapshot: {SheetCount} sheet(s), {CellCount} cell(s), {NameCount} name(s), {ChartCount} chart(s)",
            landedSheets.Count, snapshot.CellCount, addedNames.Count, snapshot.ChartCount);

        // The chart count is the snapshot's, including charts that failed to add.
        return new(landedSheets, addedNames, snapshot.ChartCount)
        {
            RefusedNames = outcomes.Refused.Select(r => r.Name).ToList(),
            UncommentedNames = outcomes.Uncommented.Select(r => r.Name).ToList(),
        };
    }

    /// <summary>
    /// Adds a sheet under its preferred name, or under <c>name (2)</c>, <c>name (3)</c>… when
    /// that one is taken.
    /// </summary>
    private string AddSheet(string preferred, string? workbook)
    {
        HashSet<string> taken = _book.GetSheets(workbook).Select(s => s.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

        string name = preferred;
        int suffix = 2;
        // Case-insensitive, so a free "data" still clashes with an existing "Data". When "Data
        // (2)" is also taken, the next try is "Data (3)".
        while (taken.Contains(name))
        {
            name = $"{preferred} ({suffix})";
            suffix++;
        }

        _book.AddSheet(name, workbook);
        return name;
    }

    /// <summary>
    /// Writes a sheet's cells in one range, holding back the formulas that refer to a table.
    /// </summary>
    private void WriteCells(string sheet, SheetState state, string? workbook, Regex? tableReference, List<(string Sheet, CellState Cell)> held)
    {
        if (state.Cells.Count == 0) return;

        if (tableReference is not null)
        {
            var tableFormulas = state.Cells.Where(c => c.IsFormula && tableReference.IsMatch(c.Formula!)).ToList();
            if (tableFormulas.Count > 0)
            {
                held.AddRange(tableFormulas.Select(c => (sheet, c)));
                // A record copy, so the snapshot is not changed: the state that Apply passes to
                // ApplyFormats, EnterLegacyArrays and the others still holds the held cells.
                state = state with { Cells = state.Cells.Except(tableFormulas).ToList() };
                if (state.Cells.Count == 0) return;
            }
        }

        // Built from the filtered state, so addresses[i] matches state.Cells[i], which KeepText
        // depends on.
        var addresses = state.Cells.Select(c => CellAddress.Parse(c.Address)).ToList();
        int top = addresses.Min(a => a.Row);
        int left = addresses.Min(a => a.Column);
        // A bounding box. For cells B2 and D5: top 2, left 2, so 4 rows by 3 columns. Positions
        // with no captured cell stay null.
        var values = new object?[addresses.Max(a => a.Row) - top + 1, addresses.Max(a => a.Column) - left + 1];

        for (int i = 0; i < state.Cells.Count; i++)
        {
            var cell = state.Cells[i];
            var address = addresses[i];
            // A captured formula has no leading "=". Text that ReadsAsItself rejects is escaped
            // now, text it cannot decide is written raw and checked afterwards by KeepText, and
            // empty text is written as is.
            values[address.Row - top, address.Column - left] = cell.IsFormula ? "=" + cell.Formula
                : cell.Value is string text && ReadsAsItself(text) == false ? Escaped(text)
                : cell.Value;
        }

        var start = new CellAddress(left, top);
        _book.WriteRange(sheet, start.ToA1(), values, workbook);
        KeepText(sheet, state, addresses, start, values, workbook);
    }

    /// <summary>
    /// Rewrites, escaped, the text cells that did not land as themselves, and returns those
    /// without a number format of their own to General.
    /// </summary>
    private void KeepText(string sheet, SheetState state, IReadOnlyList<CellAddress> addresses, CellAddress start, object?[,] values, string? workbook)
    {
        // Only the undecided texts are checked; those escaped up front already landed as text.
        var texts = Enumerable.Range(0, state.Cells.Count)
            .Where(i => !state.Cells[i].IsFormula && state.Cells[i].Value is string t && ReadsAsItself(t) is null)
            .ToList();
        if (texts.Count == 0) return;

        var engine = _book.Open(workbook);
        var end = new CellAddress(start.Column + values.GetLength(1) - 1, start.Row + values.GetLength(0) - 1);
        string[,] landed = engine.GetFormulas(sheet, start.ToA1() + ":" + end.ToA1());

        // Kept only where what the cell now holds differs from the captured text. Sorted by row,
        // then column, because Runs only joins a cell to the one just before it.
        List<(CellAddress Address, string? Text, string? NumberFormat)> changed = texts
            .Where(i => landed[addresses[i].Row - start.Row, addresses[i].Column - start.Column] != (string?)state.Cells[i].Value)
            .Select(i => (Address: addresses[i], Text: (string?)state.Cells[i].Value, NumberFormat: state.Cells[i].Format?.NumberFormat))
            .OrderBy(c => c.Address.Row).ThenBy(c => c.Address.Column).ToList();

        foreach (var run in Runs(changed))
        {
            var escaped = new object?[1, run.Count];
            for (int i = 0; i < run.Count; i++) escaped[0, i] = Escaped(run[i].Text!);

            engine.SetValues(sheet, run[0].Address.ToA1(), escaped);
        }

        // Cells with a captured number format are left alone here; ApplyFormats, which runs later,
        // sets theirs.
        foreach (var run in Runs(changed.Where(c => c.NumberFormat is null).ToList()))
            engine.SetNumberFormat(sheet, run[0].Address.ToA1() + ":" + run[^1].Address.ToA1(), "General");
    }

    /// <summary>
    /// Whether a text lands as itself: <c>false</c> where it would read as a formula, number,
    /// logical or error, <c>true</c> for empty text, <c>null</c> where only the engine can tell.
    /// </summary>
    private static bool? ReadsAsItself(string text)
    {
        if (text.Length == 0) return true;

        // A leading apostrophe counts as not itself, so escaping keeps it: "'abc" is written as
        // "''abc". Float with the invariant culture takes "-2.5" and "1e3" but not "1,000", which
        // stays undecided.
        return text[0] is '\'' or '='
            || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
            || text.Equals("TRUE", StringComparison.OrdinalIgnoreCase)
            || text.Equals("FALSE", StringComparison.OrdinalIgnoreCase)
            || CellError.FromText(text) is not null
            ? false
            : null;
    }

    /// <summary>A pattern matching any of the snapshot's table names, or <c>null</c> when it has none.</summary>
    private static Regex? TableReference(ExcelStateSnapshot snapshot)
    {
        // Escaped so dots, brackets or other regex characters in a table name match literally.
        var names = snapshot.Sheets.SelectMany(s => s.Tables).Select(t => Regex.Escape(t.Name)).ToList();

        return names.Count == 0
            ? null
            : new Regex(@"(?<![\w.])(?:" + string.Join('|', names) + @")(?![\w.])",
                RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>Recreates a sheet's tables. One without a header row is not made.</summary>
    private void AddTables(string sheet, SheetState state, string? workbook)
    {
        if (state.Tables.Count == 0) return;

        var engine = _book.Open(workbook);

        foreach (var table in state.Tables)
        {
            if (!table.ShowHeader)
            {
                _logger.LogWarning("Table '{Table}' on sheet '{Sheet}' has no header row and was not made",
                    table.Name, sheet);
                continue;
            }

            try
            {
                // Captured with its totals row inside it: drop the row back out of the range.
                CellRange range = CellRange.Parse(table.Range);
                // Only shortened while at least three rows are captured. A1:C10 becomes A1:C9.
                // A1:C2 is left as it is, so the header and one row remain.
                if (table.ShowTotals && range.End.Row > range.Start.Row + 1)
                    range = new(range.Start, new(range.End.Column, range.End.Row - 1));

                // The engine's table name can differ from the captured one, so the style change
                // below uses made.Name.
                var made = engine.AddTable(sheet, range.ToA1(), table.ShowHeader, table.Name);

                // The captured style wins over the one the engine chose.
                if (!string.Equals(made.Style, table.Style, StringComparison.OrdinalIgnoreCase))
                    engine.SetTable(sheet, made.Name, style: table.Style ?? "");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not make table '{Table}' over {Range} on sheet '{Sheet}'",
                    table.Name, table.Range, sheet);
            }
        }
    }

    /// <summary>Writes the formulas that refer to tables, once the tables exist.</summary>
    private void WriteHeld(IReadOnlyList<(string Sheet, CellState Cell)> held, string? workbook)
    {
        // Written as runs along a row rather than as one box, because a box here would also cover
        // cells already written.
        foreach (var group in held.GroupBy(h => h.Sheet))
        {
            var cells = group
                .Select(h => (Address: CellAddress.Parse(h.Cell.Address), Formula: "=" + h.Cell.Formula))
                .OrderBy(c => c.Address.Row).ThenBy(c => c.Address.Column).ToList();

            // One write per run of neighbouring cells along a row.
            List<(CellAddress Address, string Formula)> run = [];

            void Flush()
            {
                if (run.Count > 0) WriteRun(group.Key, run, workbook);
                run = [];
            }

            foreach (var cell in cells)
            {
                if (run.Count > 0
                    && cell.Address.Row == run[^1].Address.Row
                    && cell.Address.Column == run[^1].Address.Column + 1)
                {
                    run.Add(cell);
                    continue;
                }

                Flush();
                run.Add(cell);
            }

            Flush();
        }
    }

    private void WriteRun(string sheet, List<(CellAddress Address, string Formula)> run, string? workbook)
    {
        var values = new object?[1, run.Count];
        for (int i = 0; i < run.Count; i++) values[0, i] = run[i].Formula;

        _book.WriteRange(sheet, run[0].Address.ToA1(), values, workbook);
    }

    /// <summary>
    /// A cell's raw value, escaped so it can only ever land as text.
    /// </summary>
    private static string Escaped(string text) => $"'{text}";

    /// <summary>
    /// Points a name at the sheet its own sheet actually landed as.
    /// </summary>
    private static NamedRange Requalify(NamedRange name, ExcelStateSnapshot snapshot, IReadOnlyList<string> landedSheets)
    {
        // Sheets that kept their captured name are skipped. The replacement is always quoted
        // because a suffixed name such as "Data (2)" holds a space and brackets.
        for (int i = 0; i < snapshot.Sheets.Count && i < landedSheets.Count; i++)
        {
            string original = snapshot.Sheets[i].Name, landed = landedSheets[i];
            if (original.Equals(landed, StringComparison.Ordinal)) continue;

            foreach (string quoted in new[] { $"'{original}'!", original + "!" })
            {
                if (name.RefersTo.Contains(quoted, StringComparison.Ordinal))
                    return name with { RefersTo = name.RefersTo.Replace(quoted, $"'{landed}'!") };
            }
        }

        return name;
    }

    /// <summary>
    /// Installs a lambda through the workbook-scope installer rather than as a defined name.
    /// </summary>
    private bool InstallLambda(NamedRange name, NameOutcomes outcomes)
        => Land(name, outcomes, comment => _installLambda!(
            new LambdaDefinition { Name = name.Name, Formula = name.RefersTo, Description = comment ?? string.Empty },
            LambdaScope.Workbook));

    private bool Install(NamedRange name, string? workbook, NameOutcomes outcomes)
        => Land(name, outcomes, comment => { _book.AddName(name.Name, name.RefersTo, workbook, comment); return true; });

    /// <summary>
    /// Tries with the comment first. When that fails and there is a comment, it tries again without
    /// one and records the name as uncommented. An empty comment gets no retry, because the second
    /// try would be the same call. refused stays null when the installer returned false without
    /// throwing.
    /// </summary>
    private bool Land(NamedRange name, NameOutcomes outcomes, Func<string?, bool> add)
    {
        Exception? refused;
        try { if (add(name.Comment)) return true; refused = null; }
        catch (Exception ex) { refused = ex; }

        if (!string.IsNullOrEmpty(name.Comment))
        {
            try
            {
                if (add(null))
                {
                    outcomes.Uncommented.Add((name.Name, name.RefersTo, refused));
                    _logger.LogDebug(refused, "Added name '{Name}' without its comment, which was refused", name.Name);
                    return true;
                }
            }
            catch (Exception ex) { refused = ex; }
        }

        outcomes.Refused.Add((name.Name, name.RefersTo, refused));
        _logger.LogDebug(refused, "Failed to add name '{Name}' ({RefersTo})", name.Name, name.RefersTo);
        return false;
    }

    /// <summary>
    /// Splits cells, in their order, into runs of neighbours along a row.
    /// </summary>
    internal static IEnumerable<IReadOnlyList<(CellAddress Address, string? Text, string? NumberFormat)>> Runs(
        IReadOnlyList<(CellAddress Address, string? Text, string? NumberFormat)> cells)
    {
        List<(CellAddress Address, string? Text, string? NumberFormat)> run = [];
        foreach (var cell in cells)
        {
            // For A1, B1, D1, A2 this gives [A1, B1], [D1], [A2].
            if (run.Count > 0 && cell.Address.Row == run[^1].Address.Row
                              && cell.Address.Column == run[^1].Address.Column + 1)
            {
                run.Add(cell);
                continue;
            }

            if (run.Count > 0) yield return run;
            // A new list for each run, because the one just yielded is still held by the caller.
            run = [cell];
        }

        if (run.Count > 0) yield return run;
    }

    /// <summary>
    /// How names landed, so a snapshot's refused names are reported together, each with its reason.
    /// </summary>
    private sealed class NameOutcomes
    {
        /// <summary>
        /// Reported once per snapshot rather than once per name: the count and the first example.
        /// </summary>
        public void Report(ILogger logger, int total)
        {
            if (Refused.Count > 0)
            {
                var (name, refersTo, error) = Refused[0];
                logger.LogWarning(error,
                    "Excel refused {Refused} of {Total} defined names; formulas that use them show #NAME? (first: '{Name}' = {RefersTo}: {Error})",
                    Refused.Count, total, name, refersTo?.TrimStart('='), Reason(error));
            }

            if (Uncommented.Count > 0)
            {
                var (name, _, error) = Uncommented[0];
                logger.LogWarning(error,
                    "Excel refused the comment on {Uncommented} of {Total} defined names; they were added without it (first: '{Name}': {Error})",
                    Uncommented.Count, total, name, Reason(error));
            }
        }

        /// <summary>The innermost exception's message, on one line and cut at 200 characters.</summary>
        private static string Reason(Exception? error)
        {
            while (error is { InnerException: { } inner }) error = inner;
            string? message = error?.Message.ReplaceLineEndings(" ");
            // A 250-character message comes back as its first 200 characters plus "…".
            return message is null ? "refused without an error"
                 : message.Length <= 200 ? message
                 : message[..200] + "…";
        }

        public List<(string Name, string? RefersTo, Exception? Error)> Refused { get; } = [];

        /// <summary>
        /// Added without their comment rather than not at all.
        /// </summary>
        public List<(string Name, string? RefersTo, Exception? Error)> Uncommented { get; } = [];
    }

    /// <summary>Identical formats share one <c>Range</c> rather than one write each.</summary>
    private void ApplyFormats(string sheet, SheetState state, string? workbook)
    {
        // Grouped by CellFormat equality. Held table formulas are included, since this state was
        // never filtered.
        foreach (var run in state.Cells.Where(c => c.Format is not null).GroupBy(c => c.Format!))
        {
            // One format at a time, over every cell that carries it.
            if (run.Key.BorderStyle is null
                && FormatByCopy(sheet, run.Key, [.. run.Select(c => c.Address)], workbook)) continue;

            foreach (var addresses in MultiAreaAddresses(run.Select(c => c.Address)))
                _book.FormatCells(sheet, addresses, run.Key, workbook);
        }
    }

    /// <summary>
    /// Formats the first cell of each group that shares a format id, then gives the rest that
    /// cell's new id. <c>false</c> where there are fewer than two cells or the engine has no
    /// format ids.
    /// </summary>
    private bool FormatByCopy(string sheet, CellFormat format, IReadOnlyList<string> addresses, string? workbook)
    {
        var engine = _book.Open(workbook);
        // The first cell's id stands for the whole engine: when it is null, every cell is
        // formatted directly.
        if (addresses.Count < 2 || engine.GetFormatId(sheet, addresses[0]) is null) return false;

        // Grouped by each cell's id before any formatting. In each group only the first cell is
        // formatted, and its id is read back afterwards for the rest.
        foreach (var group in addresses.GroupBy(a => engine.GetFormatId(sheet, a)!.Value))
        {
            string source = group.First();
            _book.FormatCells(sheet, source, format, workbook);
            int id = engine.GetFormatId(sheet, source)!.Value;

            foreach (var targets in MultiAreaAddresses(group.Skip(1)))
            {
                // If the id cannot be set, the cells are formatted directly instead.
                if (!engine.TrySetFormatId(sheet, targets, id))
                    _book.FormatCells(sheet, targets, format, workbook);
            }
        }

        return true;
    }

    /// <summary>
    /// Groups addresses into comma-separated multi-area chunks of at most 240 characters.
    /// </summary>
    private static IEnumerable<string> MultiAreaAddresses(IEnumerable<string> addresses)
    {
        var chunk = new List<string>();
        int length = 0;

        foreach (var address in addresses)
        {
            // Each address counts with its comma, so "A1" adds 3. A joined chunk stays at 239
            // characters or less, except that one address longer than 240 goes out in a chunk of
            // its own.
            if (chunk.Count > 0 && length + address.Length + 1 > 240)
            {
                yield return string.Join(',', chunk);
                chunk.Clear();
                length = 0;
            }

            chunk.Add(address);
            length += address.Length + 1;
        }

        if (chunk.Count > 0) yield return string.Join(',', chunk);
    }

    private void ApplySizing(string sheet, SheetState state, string? workbook)
    {
        var engine = _book.Open(workbook);

        foreach (var (column, width) in state.ColumnWidths)
            engine.SetColumnCharacterWidth(sheet, $"{CellAddressHelper.ColumnNumberToLetters(column)}1", width);

        foreach (var (row, height) in state.RowHeights)
            engine.SetRowHeight(sheet, $"A{row.ToString(CultureInfo.InvariantCulture)}", height);
    }

    private void ApplyValidations(string sheet, SheetState state, string? workbook)
    {
        if (state.Validations.Count == 0) return;

        var engine = _book.Open(workbook);

        foreach (var captured in state.Validations)
        {
            try
            {
                engine.SetValidation(sheet, captured.Range, new EngineValidation
                {
                    Type = Enum.Parse<EngineValidationType>(captured.Type),
                    Comparison = captured.Comparison is null ? null : Enum.Parse<EngineComparison>(captured.Comparison),
                    Formula = captured.Formula,
                    Formula2 = captured.Formula2,
                    AllowBlank = captured.AllowBlank,
                    InputTitle = captured.InputTitle,
                    InputMessage = captured.InputMessage,
                    ErrorTitle = captured.ErrorTitle,
                    ErrorMessage = captured.ErrorMessage,
                });
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not validate {Range} on sheet '{Sheet}'", captured.Range, sheet);
            }
        }
    }

    /// <summary>
    /// The conditional formats a snapshot captured, in priority order, through the engine's own
    /// model.
    /// </summary>
    private void ApplyConditionalFormats(string sheet, SheetState state, string? workbook)
    {
        if (state.ConditionalFormats.Count == 0) return;

        var engine = _book.Open(workbook);

        // OrderBy is stable, so rules with equal priority keep their captured order.
        foreach (var rule in state.ConditionalFormats.OrderBy(r => r.Priority))
        {
            if (ToEngineRule(rule) is not { } engineRule)
            {
                _logger.LogDebug("No engine rule for a {Type} conditional format on {Range} of sheet '{Sheet}'",
                    rule.Type, rule.Range, sheet);
                continue;
            }

            try { engine.AddConditionalFormat(sheet, rule.Range, engineRule); }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not add the conditional format on {Range} of sheet '{Sheet}'", rule.Range, sheet);
            }
        }
    }

    /// <remarks>
    /// A formula is written with its leading <c>=</c> restored.
    /// </remarks>
    private static EngineConditionalFormatRule? ToEngineRule(ConditionalFormatState rule)
    {
        // A rule with no formula gets no engine rule and is logged at debug level.
        if (rule.Formula is null) return null;

        bool expression = rule.Type == "Expression";
        // The type must be exactly "Expression" or an EngineComparison name; both checks are
        // case-sensitive.
        if (!expression && !Enum.TryParse<EngineComparison>(rule.Type, out _)) return null;

        return new EngineConditionalFormatRule
        {
            Type = expression ? EngineConditionalFormatType.Expression : EngineConditionalFormatType.CellValue,
            Comparison = expression ? null : Enum.Parse<EngineComparison>(rule.Type),
            Formula = $"={rule.Formula}",
            Formula2 = rule.Formula2 is null ? null : $"={rule.Formula2}",
            FillColor = Rgb(rule.Fill),
            FontColor = Rgb(rule.FontColor),
            Bold = rule.Bold,
            StopIfTrue = rule.StopIfTrue,
        };
    }

    /// <summary>
    /// A captured <c>RRGGBB</c> as the colour the rule builders expect, or <c>null</c> for anything
    /// that is not one.
    /// </summary>
    private static string? Rgb(string? colour)
    {
        string? hex = colour?.TrimStart('#');
        // "#1F4E79" and "1F4E79" both give "#1F4E79". "#FFF" and names such as "red" give null.
        return hex is not { Length: 6 } || !hex.All(Uri.IsHexDigit) ? null : "#" + hex;
    }

    private void ApplyPageSetup(string sheet, SheetState state, string? workbook)
    {
        var captured = state.PageSetup;
        if (captured is null) return;

        try
        {
            // An unknown orientation throws from Enum.Parse, and then the whole print setup for
            // the sheet is skipped.
            _book.Open(workbook).SetPageSetup(sheet, new EnginePageSetupChange
            {
                PrintArea = captured.PrintArea,
                Orientation = Enum.Parse<EnginePageOrientation>(captured.Orientation),
                FitToPagesWide = captured.FitToPagesWide,
                FitToPagesTall = captured.FitToPagesTall,
                PrintTitleRows = captured.PrintTitleRows,
            });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not set up printing for sheet '{Sheet}'", sheet);
        }
    }

    /// <summary>
    /// Enters the legacy array formulas a sheet captured over their ranges.
    /// </summary>
    private void EnterLegacyArrays(string sheet, SheetState state, string? workbook)
    {
        // These cells were already written as ordinary formulas by WriteCells or WriteHeld. Here
        // they are entered again over their captured range.
        foreach (var cell in state.Cells.Where(c => c.IsFormula && c.LegacyArray && c.ArrayRange is not null))
        {
            try { _book.Open(workbook).SetArrayFormula(sheet, cell.ArrayRange!, cell.Formula!); }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not enter the array formula over {Sheet}!{Range}",
                    sheet, cell.ArrayRange);
            }
        }
    }

    private void AddCharts(string sheet, SheetState state, string? workbook)
    {
        foreach (var chart in state.Charts)
        {
            try { _book.AddChart(sheet, chart, workbook); }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not add chart '{Title}' to sheet '{Sheet}'", chart.Title, sheet);
            }
        }
    }
}
