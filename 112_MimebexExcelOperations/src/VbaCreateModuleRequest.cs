/*
 * Request for a named VBA module whose type defaults to StdModule, with optional code and
 * workbook.
 */
using Mimebex.Excel.Core;

namespace Mimebex.Excel.Operations;

public record VbaCreateModuleRequest
{
	public required string ModuleName { get; init; }
	public VbaModuleType Type { get; init; } = VbaModuleType.StdModule;
	public string? Code { get; init; }
	public string? Workbook { get; init; }
}
