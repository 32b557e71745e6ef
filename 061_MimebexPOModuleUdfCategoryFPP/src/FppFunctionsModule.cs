using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.FPP;

[AppModule(Id = "Mimebex.Excel.Functions.Core.FPP", Name = "Field Production Profile Functions")]
public class FppFunctionsModule : FunctionModuleBase
{
    public override ModuleDescriptor Describe()
    {
        return new ModuleDescriptor
        {
            Description = "Field-level production forecasting functions (buildup-plateau-decline, schedule aggregation)."
        };
    }

    /// <summary>
    /// The add-in context goes straight to the base class; this module keeps no state of its own.
    /// </summary>
    public FppFunctionsModule(IAddinContext context) : base(context)
    {
    }

    protected override string Category => "PO.FPP";
}
