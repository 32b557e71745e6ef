/*
 * Registers the EoS worksheet functions as one add-in module, derived from FunctionModuleBase and
 * given the add-in context through its primary constructor, with a category name and a descriptor
 * text.
 */
using Mimebex.Excel.Functions.Core;
using Mimebex.ModuleExpress;
using Mimebex.XllExpress.Extensibility;
using Mimebex.XllExpress.Extensibility.Hosting;
using ThermoFlash = Mimebex.Engineering.Thermodynamics.Flash;
using ThermoEos = Mimebex.Engineering.Thermodynamics.Eos;
using ThermoModels = Mimebex.Engineering.Thermodynamics.Models;
using ThermoEnvelopes = Mimebex.Engineering.Thermodynamics.Envelopes;
using ThermoAbstractions = Mimebex.Engineering.Thermodynamics.Abstractions;
using Mimebex.XllExpress.Aspects;
using Mimebex.Numerics.Interpolation;

namespace Mimebex.PO.Module.Udf.Category.EoS;

[AppModule(Id = "Mimebex.Excel.Functions.Core.EoS", Name = "EoS Functions")]
public class EosFunctionsModule(IAddinContext context) : FunctionModuleBase(context)
{
    /// <summary>
    /// "PO.EoS" is the prefix of every UnicodeName on the flash, fugacity and envelope functions in
    /// this document.
    /// </summary>
    protected override string Category => "PO.EoS";

    public override ModuleDescriptor Describe() =>
        new ModuleDescriptor
        {
            Description = "Equation of State thermodynamic calculations (Peng-Robinson, SRK) for hydrocarbon mixtures."
        };
}
