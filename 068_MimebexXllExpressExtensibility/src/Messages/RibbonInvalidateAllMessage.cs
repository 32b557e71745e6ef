
namespace Mimebex.XllExpress.Extensibility.Messages
{
    /// <summary>
    /// Router message raised to request that the Ribbon invalidates all loaded controls,
    /// causing Excel to re-query every callback handler.
    /// </summary>
    public sealed record RibbonInvalidateAllMessage;
}
