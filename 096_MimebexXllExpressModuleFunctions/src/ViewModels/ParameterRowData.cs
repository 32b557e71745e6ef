/*
 * Carries a name and description pair as one immutable row value.
 */
namespace Mimebex.XllExpress.Module.Functions.ViewModels
{
    /// <summary>
    /// Being a record, two rows with equal strings compare as equal.
    /// </summary>
    public sealed record ParameterRowData(string Name, string Description);
}
