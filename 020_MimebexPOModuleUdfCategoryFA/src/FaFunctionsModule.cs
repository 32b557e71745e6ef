/*
 * Declares the flow assurance add-in module, giving its identity, its description and the PO.FA
 * category.
 */
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.FA;

[AppModule(Id = "Mimebex.Excel.Functions.Core.FA", Name = "Flow Assurance Functions")]
public class FaFunctionsModule : FunctionModuleBase
{
    public FaFunctionsModule(IAddinContext context) : base(context)
    {
    }

    public override ModuleDescriptor Describe()
    {
        return new ModuleDescriptor
        {
            Description = "Flow assurance calculations (hydrate prevention, corrosion prediction, erosion)."
        };
    }

    /// <summary>
    /// Matches the prefix that begins every name in FaFunctionNames.
    /// </summary>
    protected override string Category => "PO.FA";
}
