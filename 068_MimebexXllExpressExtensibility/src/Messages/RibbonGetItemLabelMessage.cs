
namespace Mimebex.XllExpress.Extensibility.Messages
{
    /// <summary>
    /// Router message raised to retrieve the <c>label</c> attribute for a dynamically
    /// generated Ribbon menu item.
    /// </summary>
    /// <param name="ControlId">The Ribbon control id whose items are being enumerated.</param>
    /// <param name="Index">The zero-based index of the item within the control.</param>
    /// <remarks>
    /// To supply a label, set
    /// <see cref="RibbonGetItemLabelMessage.Label"/> and mark
    /// <see cref="RibbonGetItemLabelMessage.Handled"/> as <c>true</c>.
    /// </remarks>
    [Obsolete("Use IRibbonItemMetadataProvider.SetItemLabel/GetItemLabel instead.")]
    public sealed record RibbonGetItemLabelMessage(string ControlId, int Index)
    {
        /// <summary>
        /// Gets or sets the label text.
        /// </summary>
        public string? Label { get; set; }

        /// <summary>
        /// Gets or sets whether some other subscriber has handled the request.
        /// </summary>
        public bool Handled { get; set; }
    }
}
