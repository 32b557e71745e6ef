/*
 * Obsolete record keyed by a nullable control id, with mutable Count and Handled that default to 0
 * and false.
 */
using System;

namespace Mimebex.XllExpress.Extensibility.Messages;

[Obsolete("Use IRibbonItemMetadataProvider.SetItemCount/GetItemCount instead.")]
public sealed record RibbonGetItemCountMessage(string? ControlId)
{
	public int Count { get; set; }
	public bool Handled { get; set; }
}
