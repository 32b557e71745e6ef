// Stand-in for Excel-DNA's ExcelFunctionAttribute and ExcelArgumentAttribute, which no registry
// here serves (Excel cannot run here). They carry the description of a worksheet function and of
// its arguments into a registration.
namespace ExcelDna.Integration;

[AttributeUsage(AttributeTargets.Method)]
public class ExcelFunctionAttribute : Attribute
{
    public string? Name { get; set; }

    public string? Description { get; set; }

    public string? Category { get; set; }

    public string? HelpTopic { get; set; }

    public bool IsVolatile { get; set; }

    public bool IsHidden { get; set; }

    public bool IsMacroType { get; set; }

    public bool IsThreadSafe { get; set; }
}

[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
public class ExcelArgumentAttribute : Attribute
{
    public string? Name { get; set; }

    public string? Description { get; set; }

    public bool AllowReference { get; set; }
}
