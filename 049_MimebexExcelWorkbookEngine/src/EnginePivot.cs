/*
 * Immutable record pairing a pivot's name with its source, both as strings.
 */
namespace Mimebex.Excel.WorkbookEngine;

public sealed record EnginePivot(string Name, string Source);
