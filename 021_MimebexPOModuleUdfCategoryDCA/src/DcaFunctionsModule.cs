using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.DCA;

[AppModule(
    Id = "Mimebex.Excel.Functions.Core.DeclineCurves",
    Name = "Decline Curves Functions")]
public class DcaFunctionsModule(
    IAddinContext context)
    : FunctionModuleBase(context)
{
    public override ModuleDescriptor Describe() =>
        new() { Description = "Decline curve analysis functions (Arps, Duong, Power Law, etc.)." };

    protected override string Category => "PO.DCA";
}
