/*
 * Declares the pipe-flow function module to the add-in host with a fixed Id and the "PO.VFP"
 * category, which matches the prefix of every name in PipeFlowFunctionNames.
 */
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.VFP;

[AppModule(Id = "Mimebex.Excel.Functions.Core.PipeFlow", Name = "Pipe Flow Functions")]
public class VfpFunctionsModule(IAddinContext context) : FunctionModuleBase(context)
{
    protected override string Category => "PO.VFP";

    public override ModuleDescriptor Describe() => new() { Description = "Pipe flow analysis functions (Beggs & Brill, Gray, Hagedorn & Brown)." };
}
