using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimebex.Excel.Core;
using Mimebex.Excel.WorkbookEngine;
using Mimebex.PO.Module.CaseGenerator.Models;

namespace Mimebex.PO.Module.CaseGenerator.Services;

/// <summary>
/// The cases of the Excel selection and the files made from them. The selection's first row holds
/// the header of the output-file column and then the token names (as the template writes them,
/// <c>&lt;%NAME%&gt;</c>); each further row is one case: its output file name, then its token values.
/// </summary>
public static class CaseFiles
{
    /// <summary>Reads the current selection's token names and cases; an empty cell reads as "".</summary>
    public static (string[] TokenNames, List<PreviewRowModel> Cases) ReadSelection(IWorkbookEngine engine)
    {
        var selection = engine.GetSelection();
        if (selection.Error is not null)
            throw new InvalidOperationException(selection.Error);

        var cells = engine.GetValues(selection.Sheet, selection.SelectedRange);
        string Text(int row, int column) => CellValueFormatter.Format(cells[row, column]) ?? "";
        List<string> Values(int row) => [.. Enumerable.Range(1, cells.GetLength(1) - 1).Select(c => Text(row, c))];

        string[] tokenNames = [.. Values(0)];
        var cases = Enumerable.Range(1, cells.GetLength(0) - 1)
            .Select(r => new PreviewRowModel(Text(r, 0), Values(r), tokenNames))
            .ToList();
        return (tokenNames, cases);
    }

    /// <summary>
    /// What would make a file wrong: a token of the table that the template does not contain, and a
    /// case without an output file name.
    /// </summary>
    public static IEnumerable<ValidationEntry> Validate(string template, IEnumerable<string> tokenNames, IEnumerable<PreviewRowModel> cases) =>
        tokenNames.Where(t => !template.Contains(t, StringComparison.Ordinal))
            .Select(t => new ValidationEntry(false, $"The template does not contain the token {t}."))
            .Concat(cases.Select((c, i) => (c.OutputFile, Case: i + 1))
                .Where(c => string.IsNullOrWhiteSpace(c.OutputFile))
                .Select(c => new ValidationEntry(false, $"Case {c.Case} has no output file name.")));

    /// <summary>The template text with every token replaced by the case's value.</summary>
    public static string Fill(string template, PreviewRowModel @case)
    {
        foreach (var (token, value) in @case.TokenPairs)
            template = template.Replace(token, value, StringComparison.Ordinal);
        return template;
    }

    /// <summary>Writes each case's file into the folder; returns how many were written.</summary>
    public static int Write(string template, string folder, IReadOnlyCollection<PreviewRowModel> cases)
    {
        foreach (var @case in cases)
            File.WriteAllText(Path.Combine(folder, @case.OutputFile), Fill(template, @case));
        return cases.Count;
    }
}
