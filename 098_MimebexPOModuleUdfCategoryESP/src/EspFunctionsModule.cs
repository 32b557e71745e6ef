/*
 * Registers the ESP worksheet functions as one add-in module under the category PO.ESP, the prefix
 * every UnicodeName in these classes starts with. The module only describes itself and passes the
 * add-in context to FunctionModuleBase.
 */
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.ESP;

[AppModule(Id = "Mimebex.Excel.Functions.Core.ESP", Name = "ESP Design Functions")]
public class EspFunctionsModule : FunctionModuleBase
{
    protected override string Category => "PO.ESP";

    public override ModuleDescriptor Describe() =>
        new()
        {
            Description = "Electric Submersible Pump design and sizing calculations (hydraulics, gas handling, motor/cable sizing)."
        };

    public EspFunctionsModule(IAddinContext context) : base(context) { }
}
