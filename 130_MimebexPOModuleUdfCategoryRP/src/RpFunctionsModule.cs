using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;

namespace Mimebex.PO.Module.Udf.Category.RP;

/// <summary>
/// Rod pump package: sucker rod pumping strings, pump performance, and the rod load, stress and
/// pumping-speed calculations.
/// </summary>
[AppModule(
    Id = "Mimebex.Excel.Functions.Core.RP",
    Name = "Rod Pump Functions")]
public class RpFunctionsModule : FunctionModuleBase
{
    /// <inheritdoc/>
    public override ModuleDescriptor Describe() => new()
    {
        Description = "Rod pump (sucker rod pumping) design calculations (pump displacement, rod loads, torque analysis).",
    };
    
    /// <summary>Initialises the Rod Pump (RP) function module; the registry passes the host context.</summary>
    public RpFunctionsModule(Mimebex.XllExpress.Extensibility.Hosting.IAddinContext context) : base(context) { }

    /// <inheritdoc/>
    protected override string Category => "PO.RP";
}
