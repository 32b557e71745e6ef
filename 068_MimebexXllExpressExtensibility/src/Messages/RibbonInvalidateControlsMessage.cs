
namespace Mimebex.XllExpress.Extensibility.Messages
{
    /// <summary>
    /// Router message raised to request that the Ribbon invalidates the specified set of
    /// controls in a single batch.
    /// </summary>
    /// <param name="ControlIds">The ids of the controls to invalidate.</param>
    public sealed record RibbonInvalidateControlsMessage(params string[] ControlIds);
}
