/*
 * Registers the SCAL functions as an add-in module: the AppModule attribute gives its identity,
 * Describe gives its text, and Category groups them.
 */
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.SCAL;

[AppModule(Id = "Mimebex.Excel.Functions.Core.SCAL", Name = "SCAL Functions")]
public class ScalFunctionsModule : FunctionModuleBase
{
    public override ModuleDescriptor Describe()
    {
        return new ModuleDescriptor
        {
            Description = "Special Core Analysis Lab functions (relative permeability).",
        };
    }

    public ScalFunctionsModule(IAddinContext context) : base(context)
    {
    }

    /// <summary>
    /// Same string as the prefix of every name in ScalFunctionNames.
    /// </summary>
    protected override string Category => "PO.SCAL";
}
