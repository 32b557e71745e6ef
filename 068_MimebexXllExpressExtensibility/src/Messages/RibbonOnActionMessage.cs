/*
 * Immutable record pairing a nullable control id with a nullable tag.
 */
namespace Mimebex.XllExpress.Extensibility.Messages;

public sealed record RibbonOnActionMessage(string? ControlId, string? Tag);
