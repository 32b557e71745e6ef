/*
 * Obsolete record of nullable control id and tag, superseded by RibbonOnActionMessage.
 */
using System;

namespace Mimebex.XllExpress.Extensibility.Messages;

[Obsolete("Use RibbonOnActionMessage instead.")]
public sealed record RibbonActionMessage(string? ControlId, string? Tag);
