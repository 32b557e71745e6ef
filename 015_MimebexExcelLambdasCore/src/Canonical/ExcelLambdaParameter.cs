/*
 * Describes one lambda parameter by name, unit and description; object initializers must set all
 * three.
 */
namespace Mimebex.Excel.Lambdas.Core.Canonical;

public sealed class ExcelLambdaParameter
{
    public required string Name { get; init; }
    public required string Unit { get; init; }
    public required string Description { get; init; }
}
