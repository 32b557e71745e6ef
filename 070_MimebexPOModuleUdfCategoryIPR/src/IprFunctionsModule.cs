/*
 * Registers the PO.IPR function category as an add-in module, giving the host its identifier,
 * display name and description.
 */
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.IPR;

[AppModule(Id = "Mimebex.Excel.Functions.Core.WellFlow", Name = "Well Flow Functions")]
public class IprFunctionsModule : FunctionModuleBase
{
    public override ModuleDescriptor Describe()
    {
        return new ModuleDescriptor { Description = "Well flow calculation functions." };
    }

    public IprFunctionsModule(IAddinContext context) : base(context) { }

    /// <summary>
    /// Matches the PO.IPR prefix shared by every function name in this category.
    /// </summary>
    protected override string Category => "PO.IPR";
}
