/*
 * Registers the PO.FRAC function category, hands the add-in context to the base class and supplies
 * the module's description text.
 */
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.Frac;

/// <summary>
/// Module description for Hydraulic Fracturing UDF Functions.
/// </summary>
[AppModule(Id = "Mimebex.Excel.Functions.Core.Frac", Name = "Frac Functions")]
public class FracFunctionsModule : FunctionModuleBase
{
    public override ModuleDescriptor Describe() =>
        new() { Description = "Hydraulic fracturing calculation functions." };

    public FracFunctionsModule(IAddinContext context) : base(context) { }

    /// <summary>
    /// Matches the PO.FRAC prefix that begins every worksheet function name in the geometry and
    /// leakoff classes.
    /// </summary>
    protected override string Category => "PO.FRAC";
}
