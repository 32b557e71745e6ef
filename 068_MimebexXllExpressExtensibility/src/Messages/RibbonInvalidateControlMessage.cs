
namespace Mimebex.XllExpress.Extensibility.Messages
{
    /// <summary>
    /// Router message raised to request that the Ribbon invalidates a specific control so
    /// that its callback handlers are re-queried.
    /// </summary>
    /// <param name="ControlId">The id of the control to invalidate.</param>
    public sealed record RibbonInvalidateControlMessage(string ControlId);
}
