/*
 * Obsolete record keyed by nullable control id; mutable Text starts null, Handled false.
 */
using System;

namespace Mimebex.XllExpress.Extensibility.Messages;

[Obsolete("Use IRibbonItemMetadataProvider.SetText/GetText instead.")]
public sealed record RibbonGetTextMessage(string? ControlId)
{
	public string? Text { get; set; }
	public bool Handled { get; set; }
}
