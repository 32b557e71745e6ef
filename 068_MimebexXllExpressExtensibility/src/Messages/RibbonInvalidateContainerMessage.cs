
namespace Mimebex.XllExpress.Extensibility.Messages
{
    /// <summary>
    /// Router message raised to request that the Ribbon invalidates every control
    /// contained within a given ribbon group.
    /// </summary>
    /// <param name="ContainerId">The id of the container (ribbon group) to invalidate.</param>
    public sealed record RibbonInvalidateContainerMessage(string ContainerId);
}
