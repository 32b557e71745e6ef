/*
 * Narrow VBA interfaces for compiling, running macros or functions, and reading trust facts, which
 * requires a workbook name.
 */
namespace Mimebex.Excel.Operations;

public interface IVbaCompiler
{
	VbaCompileResult Compile(string? workbook = null);
}

public interface IVbaExecutor
{
	VbaRunResult RunMacro(VbaRunMacroRequest request);
	VbaRunResult RunFunction(VbaRunFunctionRequest request);
}

public interface IVbaTrustReader
{
	VbaTrustFacts Read(string workbook);
}
