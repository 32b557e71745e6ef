using System.Text.Json.Serialization;
using Mimebex.Excel.Blueprints.Core.Canonical;

namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>
/// The result of the neutral blueprint calculation service: one evaluation of the canonical value graph,
/// mapped onto blueprint cell coordinates (<see cref="BlueprintCellData"/>).
/// </summary>
public sealed class BlueprintCalculationResult : IBlueprintCalcResult
{
    /// <summary>The evaluated blueprint's identity — id, name, category — and definition (<see cref="SourceContent"/>).</summary>
    public BlueprintCalcSubject Subject { get; }

    /// <summary>One entry per evaluated cell.</summary>
    public IReadOnlyList<BlueprintCellData> Cells { get; }

    public IReadOnlyList<string> Errors { get; }

    /// <summary>
    /// The failures the evaluator absorbed, exceptions intact. Empty for a result built with message text
    /// alone. Excluded from serialisation — an exception object has no JSON shape; the messages in
    /// <see cref="Errors"/> are the wire carrier.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<BlueprintCalcFault> Faults { get; }

    /// <summary>
    /// The recorded exception: null when there is none, the single one, or an <see cref="AggregateException"/>
    /// over all of them. Excluded from serialisation; the error text is the wire carrier.
    /// </summary>
    [JsonIgnore]
    public Exception Fault => Faults.Count switch
    {
        0 => null,
        1 => Faults[0].Exception,
        _ => new AggregateException(Faults.Select(f => f.Exception))
    };

    public bool Success { get; }
    public int MaxRow { get; }
    public int MaxColumn { get; }

    /// <summary>The blueprint's declared charts, resolved against the evaluated values.</summary>
    public IReadOnlyList<BlueprintChartResult> Charts { get; }

    /// <summary>
    /// Only subject is null-checked. cells and errors are stored as given, and HasFaults, GetCell
    /// and WithFaultText enumerate them.
    /// </summary>
    public BlueprintCalculationResult(
        BlueprintCalcSubject subject,
        IReadOnlyList<BlueprintCellData> cells,
        IReadOnlyList<string> errors,
        bool success,
        int maxRow,
        int maxColumn,
        IReadOnlyList<BlueprintCalcFault> faults = null,
        IReadOnlyList<BlueprintChartResult> charts = null)
    {
        Subject = subject ?? throw new ArgumentNullException(nameof(subject));
        Cells = cells;
        Errors = errors;
        Faults = faults ?? [];
        Success = success;
        MaxRow = maxRow;
        MaxColumn = maxColumn;
        Charts = charts ?? [];
    }

    /// <summary>True when a fault was recorded, on the result or on any cell.</summary>
    public bool HasFaults => Faults.Count > 0 || Cells.Any(c => c.Exception != null);

    /// <summary>
    /// A copy whose recorded faults read <paramref name="textFor"/>'s text for each exception. An error that
    /// ends with its exception's message has that tail replaced; any other faulted error, and the message (or
    /// else the error) of each faulted cell, is replaced whole. The copy carries no <see cref="Faults"/>.
    /// </summary>
    public BlueprintCalculationResult WithFaultText(Func<Exception, string> textFor)
    {
        ArgumentNullException.ThrowIfNull(textFor);
        // With nothing faulted, the same instance is returned instead of a copy.
        if (!HasFaults)
            return this;

        // Keyed by reference, so textFor runs once per exception object even when it is shared by
        // a fault and cells, and every place it appears gets identical text.
        var texts = new Dictionary<Exception, string>(ReferenceEqualityComparer.Instance);
        string TextFor(Exception exception)
        {
            if (!texts.TryGetValue(exception, out var text))
                texts[exception] = text = textFor(exception);
            return text;
        }

        // Replace the exception's message at the end of each recorded error; an error that does not end
        // with it is replaced whole.
        var errors = Errors.ToList();
        foreach (var fault in Faults)
        {
            // A fault whose Error is not in Errors is skipped. When two errors have the same text,
            // the first fault rewrites the first occurrence, so the next lookup finds the second
            // one unless the rewritten text matches.
            var index = errors.IndexOf(fault.Error);
            if (index >= 0)
            {
                var message = fault.Exception.Message;
                // Example: Error "B2: Division by zero", message "Division by zero", text "Cannot
                // divide" gives "B2: Cannot divide". An empty message always leads to a whole
                // replacement.
                errors[index] = message.Length > 0 && fault.Error.EndsWith(message, StringComparison.Ordinal)
                    ? string.Concat(fault.Error.AsSpan(0, fault.Error.Length - message.Length), TextFor(fault.Exception))
                    : TextFor(fault.Exception);
            }
        }

        // A faulted cell that has a message gets only its message rewritten; otherwise its error
        // is replaced.
        var cells = Cells.Select(c => c.Exception == null
            ? c
            : c.Message != null
                ? c.WithMessage(TextFor(c.Exception))
                : c.WithError(TextFor(c.Exception))).ToList();

        // Faults is dropped on purpose, so the copy's Errors are plain text. Charts carry over
        // unchanged.
        return new BlueprintCalculationResult(Subject, cells, errors, Success, MaxRow, MaxColumn, charts: Charts);
    }

    /// <summary>
    /// The cell at the given blueprint address, or null when there is none.
    /// </summary>
    public BlueprintCellData GetCell(int row, int column)
        => Cells.FirstOrDefault(c => c.Row == row && c.Column == column);

    string IBlueprintCalcResult.SourceContent => Subject.SourceContent;
    string IBlueprintCalcResult.Id => Subject.Id;
    string IBlueprintCalcResult.Name => Subject.Name;
    string IBlueprintCalcResult.Category => Subject.Category;
    IReadOnlyList<BlueprintNamedRange> IBlueprintCalcResult.NamedRanges => Subject.NamedRanges;
    IReadOnlyList<BlueprintLambdaRef> IBlueprintCalcResult.Lambdas => Subject.Lambdas;

    /// <summary>True when any cell did not come from the blueprint itself.</summary>
    public bool HasSpill => Cells.Any(c => !c.IsFromBlueprint);

    /// <summary>Number of cells that did not come from the blueprint itself.</summary>
    public int SpillCellCount => Cells.Count(c => !c.IsFromBlueprint);
}
