/*
 * Pairs a pass or fail flag with its message for one validation result.
 */
namespace Mimebex.PO.Module.CaseGenerator.Models;

public record ValidationEntry(bool IsValid, string Message);
