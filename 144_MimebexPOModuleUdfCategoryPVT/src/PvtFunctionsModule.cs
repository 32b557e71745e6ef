using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.PVT;

/// <summary>
/// Registers the fluid-property (PVT) worksheet functions as a single add-in module.
/// </summary>
[AppModule(Id = "Mimebex.Excel.Functions.Core.PVT", Name = "PVT Functions")]
public class PvtFunctionsModule : FunctionModuleBase
{
    public override ModuleDescriptor Describe()
    {
        // Keep this text in step with the oil, gas and water functions it lists.
        return new ModuleDescriptor
        {
            Description = "Fluid property (PVT) correlations - oil (Standing Pb, Rs, Bo; Beal and Beggs-Robinson viscosity), gas (Sutton pseudo-criticals, Dranchuk-Abou-Kassem Z, Lee-Gonzalez-Eakin viscosity) and water (McCain Bw).",
        };
    }

    public PvtFunctionsModule(IAddinContext context) : base(context)
    {
    }

    /// <summary>
    /// This matches the PO.PVT prefix of every UnicodeName here, so the functions are grouped
    /// under one category.
    /// </summary>
    protected override string Category => "PO.PVT";
}
