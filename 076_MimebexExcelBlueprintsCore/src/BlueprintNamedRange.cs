namespace Mimebex.Excel.Blueprints.Core
{
    /// <summary>
    /// A named range defined as part of an Excel blueprint.
    /// </summary>
    public sealed class BlueprintNamedRange
    {
        public required string Name { get; init; }
        public required string RefersTo { get; init; }
        public string? Description { get; init; }
    }
}
