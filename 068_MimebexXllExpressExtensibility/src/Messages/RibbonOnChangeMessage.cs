/*
 * Immutable record pairing a nullable control id with a nullable value string.
 */
namespace Mimebex.XllExpress.Extensibility.Messages;

public sealed record RibbonOnChangeMessage(string? ControlId, string? Value);
