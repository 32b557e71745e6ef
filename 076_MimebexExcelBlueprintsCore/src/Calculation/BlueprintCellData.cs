using System.Text.Json.Serialization;

namespace Mimebex.Excel.Blueprints.Core.Calculation;

/// <summary>
/// One cell of a blueprint's grid: the <see cref="Address"/>, the formula
/// or literal <see cref="Value"/>, whether it is a
/// formula, and — once the calculation has run — its
/// <see cref="CalculatedValue"/>, <see cref="Error"/>, diagnostic <see cref="Exception"/> and
/// spill state.
/// </summary>
public sealed class BlueprintCellData
{
    public int Row { get; init; }

    public int Column { get; init; }

    public bool IsFormula { get; init; }

    public string CalculatedValue { get; init; }

    public string? Error { get; init; }

    public string? Message { get; init; }

    /// <summary>
    /// The exception stays out of JSON output and lives only in memory.
    /// </summary>
    [JsonIgnore]
    public Exception? Exception { get; init; }

    /// <summary>The owning dynamic-array anchor, if any.</summary>
    public string? SpillParent { get; init; }

    /// <summary>
    /// WithMessage and WithError copy every property except Exception, so the returned cell has no
    /// Exception.
    /// </summary>
    public BlueprintCellData WithMessage(string? message) => new()
    {
        Row = Row, Column = Column, Address = Address, Value = Value, IsFormula = IsFormula,
        CalculatedValue = CalculatedValue, Error = Error, Message = message,
        IsFromBlueprint = IsFromBlueprint, SpillParent = SpillParent,
    };

    public BlueprintCellData WithError(string? error) => new()
    {
        Row = Row, Column = Column, Address = Address, Value = Value, IsFormula = IsFormula,
        CalculatedValue = CalculatedValue, Error = error, Message = Message,
        IsFromBlueprint = IsFromBlueprint, SpillParent = SpillParent,
    };

    public string Address { get; init; } = "";

    public string Value { get; init; } = "";

    /// <summary>
    /// This defaults to true, so cells not from the blueprint must set it to false explicitly.
    /// </summary>
    public bool IsFromBlueprint { get; init; } = true;
}
