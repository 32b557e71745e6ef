namespace Mimebex.Excel.Operations;

/// <summary>
/// A VBE component's kind; the values are the VBA object model's vbext_ComponentType.
/// </summary>
public enum VbaModuleType
{
	StdModule = 1,
	ClassModule = 2,
	MSForm = 3,
	ActiveXDesigner = 11,
	Document = 100,
}
