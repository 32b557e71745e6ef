namespace Mimebex.Excel.Blueprints.Core
{
    /// <summary>
    /// A lambda function defined as part of an Excel blueprint.
    /// </summary>
    public sealed class BlueprintLambda
    {
        public required string Name { get; init; }
        public required string Formula { get; init; }
        public string? Description { get; init; }
    }
}
