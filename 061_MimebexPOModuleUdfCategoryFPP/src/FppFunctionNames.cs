namespace Mimebex.PO.Module.Udf.Category.FPP;

/// <summary>
/// These strings repeat the ExcelUDF names verbatim, so edit both together.
/// </summary>
public static class FppFunctionNames
{
    public const string FieldRate = "PO.FPP.Field.Rate";
    public const string FieldProd = "PO.FPP.Field.Prod";
    public const string SchedRate = "PO.FPP.Sched.Rate";
    public const string SchedProd = "PO.FPP.Sched.Prod";
}
