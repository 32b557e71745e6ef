using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;

namespace Mimebex.PO.Module.Udf.Category.GL;

/// <summary>
/// UDF module for gas lift functions (valve sizing, injection, nodal analysis).
/// </summary>
[AppModule(Id = "Mimebex.Excel.Functions.Core.GL", Name = "Gas Lift Functions")]
public class GlFunctionsModule : FunctionModuleBase
{
    public override ModuleDescriptor Describe()
        => new() { Description = "Gas lift design and optimization calculations (valve sizing, injection design, nodal analysis)." };

    public GlFunctionsModule(IAddinContext context) : base(context) { }

    /// <summary>
    /// The "PO.GL" prefix matches the start of every worksheet name in this category, so keep the
    /// two in step.
    /// </summary>
    protected override string Category => "PO.GL";
}
