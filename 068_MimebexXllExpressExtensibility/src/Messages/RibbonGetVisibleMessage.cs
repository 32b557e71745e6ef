
namespace Mimebex.XllExpress.Extensibility.Messages
{
    /// <summary>
    /// Router message raised to determine whether a Ribbon control or action should be
    /// visible. <see cref="IsVisible"/> starts as <c>true</c>;
    /// handlers may clear it to suppress the item.
    /// </summary>
    /// <param name="ActionId">The id of the action.</param>
    /// <param name="ControlId">The id of the control associated with the action, if any.</param>
    [Obsolete("Use IRibbonItemMetadataProvider.SetVisible/GetVisible instead.")]
    public sealed record RibbonGetVisibleMessage(string ActionId, string ControlId)
    {
        /// <summary>
        /// Gets or sets a value indicating whether the item is visible.
        /// </summary>
        public bool IsVisible { get; set; } = true;
    }
}
