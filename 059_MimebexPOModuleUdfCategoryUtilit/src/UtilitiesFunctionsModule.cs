/*
 * Registers the utilities functions as an add-in module. The attribute gives its id and name,
 * Describe gives its description text, and Category hands the PO.Utilities group string to
 * FunctionModuleBase.
 */
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.Utilities;

[AppModule(Id = "Mimebex.Excel.Functions.Core.Utilities", Name = "Utilities Functions")]
public class UtilitiesFunctionsModule : FunctionModuleBase
{
    public override ModuleDescriptor Describe()
    {
        return new ModuleDescriptor
        {
            Description = "Utility functions (data analysis, interpolation, conversions)."
        };
    }

    public UtilitiesFunctionsModule(IAddinContext context) : base(context)
    {
    }

    protected override string Category => "PO.Utilities";
}
