using Mimebex.Engineering.Core.Measures;
using Mimebex.Engineering.Core.Validation;
using Mimebex.Engineering.PVT.Correlations;
using Mimebex.Engineering.VFP.Abstractions;
using Mimebex.Engineering.VFP.Models;
using Mimebex.Engineering.VFP.MultiPhase;
using Mimebex.UnitsOfMeasure;
using static Mimebex.Engineering.PVT.Correlations.GasViscosity;
using static Mimebex.Engineering.PVT.Correlations.GasZFactor;

namespace Mimebex.Engineering.VFP.Providers;

/// <summary>
/// Caches construction-time gas state and condition-invariant Dranchuk-Abou-Kassem and LGE terms, keeping the full canonical
/// implementations as the fallback path.
/// </summary>
public class TraverseFluidProvider : IVfpFluidProvider
{
    // Windows over the canonical validation bounds, used by the fast path.
    private static readonly BoundsWindow PressureWindow = BoundsWindow.Of(PressureBounds.Reservoir);
    private static readonly BoundsWindow TemperatureWindow = BoundsWindow.Of(TemperatureBounds.AnyRankine);
    private static readonly BoundsWindow MolecularWeightWindow = BoundsWindow.Of(MolecularWeightBounds.Gas);
    private static readonly BoundsWindow ReducedPressureWindow = BoundsWindow.Of(ReducedPropertyBounds.Pressure);
    private static readonly BoundsWindow ReducedTemperatureWindow = BoundsWindow.Of(ReducedPropertyBounds.Temperature);
    private static readonly BoundsWindow ZFactorWindow = BoundsWindow.Of(ZFactorBounds.Gas);
    private static readonly BoundsWindow GasDensityWindow = BoundsWindow.Of(DensityBounds.Gas);
    private static readonly BoundsWindow GasViscosityWindow = BoundsWindow.Of(ViscosityBounds.Gas);
    private static readonly BoundsWindow GasVolumeFactorWindow = BoundsWindow.Of(FvfBounds.Gas);

    private readonly Temperature _temperature;

    private readonly Density _liquidDensity;
    private readonly Viscosity _liquidViscosity;
    private readonly InterfacialTension _surfaceTension;
    private readonly VolumeFactor _oilFVF;
    private readonly SolutionRelation _solutionGOR;
    private readonly Pressure _ppc;
    private readonly Temperature _tpc;
    private readonly GasReducedTemperature _tpr;
    private readonly MolecularWeight _apparentMolecularWeight;
    private readonly DranchukAbouKassemCoefficients _dakCoefficients;
    private readonly LgeTemperatureTerms _lgeTerms;

    // Primitive magnitudes for the TryGas fast path.
    private readonly double _ppcPsi;

    private readonly double _tpcDegR;
    private readonly double _temperatureDegR;
    private readonly double _tprValue;
    private readonly double _molecularWeightGPerMol;
    private readonly bool _fastReady;

    /// <summary>Stock-tank liquid surface density in pounds per cubic foot.</summary>
    internal double LiquidDensityLbPerFt3 { get; }

    /// <summary>Stock-tank liquid surface viscosity in centipoise.</summary>
    internal double LiquidViscosityCP { get; }

    /// <summary>Oil volume factor in barrels per stock-tank barrel.</summary>
    internal double OilVolumeFactorBblPerStb { get; }

    /// <summary>Solution gas-oil ratio in standard cubic feet per stock-tank barrel.</summary>
    internal double SolutionGorScfPerStb { get; }

    /// <summary>
    /// Surface tension used by the multiphase correlation groups, in dynes per centimetre.
    /// </summary>
    internal double GroupTensionDynesPerCm { get; }

    /// <summary>Creates a provider for a single-phase gas traverse.</summary>
    /// <param name="gasSG">Gas specific gravity.</param>
    /// <param name="liquidDensity">Stock-tank liquid surface density.</param>
    /// <param name="liquidViscosity">Stock-tank liquid surface viscosity.</param>
    /// <param name="surfaceTension">Stock-tank liquid surface tension.</param>
    /// <param name="temperature">Traverse temperature.</param>
    /// <remarks>Uses one barrel per stock-tank barrel and zero standard cubic feet per stock-tank barrel.</remarks>
    public TraverseFluidProvider(
        GasSpecificGravity gasSG,
        Density liquidDensity,
        Viscosity liquidViscosity,
        InterfacialTension surfaceTension,
        Temperature temperature)
        : this(
            gasSG,
            liquidDensity,
            liquidViscosity,
            surfaceTension,
            VolumeFactor.FromBblPerStb(1),
            SolutionRelation.FromScfPerStb(0),
            temperature)
    { }

    /// <summary>
    /// Creates a provider with an explicit oil volume factor and solution gas-oil ratio.
    /// </summary>
    /// <param name="gasSG">Associated-gas specific gravity.</param>
    /// <param name="liquidDensity">Stock-tank liquid surface density.</param>
    /// <param name="liquidViscosity">Stock-tank liquid surface viscosity.</param>
    /// <param name="surfaceTension">Stock-tank liquid surface tension.</param>
    /// <param name="oilFVF">Oil volume factor at reservoir conditions.</param>
    /// <param name="solutionGOR">Solution gas-oil ratio at reservoir conditions.</param>
    /// <param name="temperature">Traverse temperature.</param>
    public TraverseFluidProvider(
        GasSpecificGravity gasSG,
        Density liquidDensity,
        Viscosity liquidViscosity,
        InterfacialTension surfaceTension,
        VolumeFactor oilFVF,
        SolutionRelation solutionGOR,
        Temperature temperature)
    {
        // Only surface tension is range-checked here; the other measures are stored as given.
        InterfacialTensionBounds.Any.Validate(surfaceTension, nameof(surfaceTension));
        _liquidDensity = liquidDensity;
        _liquidViscosity = liquidViscosity;
        _surfaceTension = surfaceTension;
        _oilFVF = oilFVF;
        _solutionGOR = solutionGOR;
        _temperature = temperature;
        // Sutton pseudo-critical values from gas gravity; every later gas property depends on
        // these two.
        _ppc = GasPseudoCriticalPressure.BySutton(gasSG);
        _tpc = GasPseudoCriticalTemperature.BySutton(gasSG);
        _tpr = GasReducedTemperature.Tr(temperature, _tpc);
        _apparentMolecularWeight = MolecularWeight.AparrentMolecularWeight(gasSG);
        // These coefficients depend only on Tpr, so they hold only for the constructor
        // temperature; any other temperature rebuilds them.
        _dakCoefficients = DranchukAbouKassemCoefficients.At(_tpr.Dmnl);
        _lgeTerms = LgeTemperatureTerms.At(temperature, _apparentMolecularWeight);

        // Magnitudes are unwrapped once so TryGas at the constructor temperature does no unit
        // work.
        _ppcPsi = _ppc.Psi;
        _tpcDegR = _tpc.DegR;
        _temperatureDegR = temperature.DegR;
        _tprValue = _tpr.Dmnl;
        _molecularWeightGPerMol = _apparentMolecularWeight.GPerMol;

        LiquidDensityLbPerFt3 = liquidDensity.LbPerFt3;
        LiquidViscosityCP = liquidViscosity.CP;
        OilVolumeFactorBblPerStb = oilFVF.BblPerStb;
        SolutionGorScfPerStb = solutionGOR.ScfPerStb;
        // If the tension cannot be mapped to the correlation groups, the fast path is switched off
        // instead of failing construction.
        try
        {
            GroupTensionDynesPerCm = CorrelationTension.ForGroups(surfaceTension).DynesPerCm;

            // Positive pseudo-critical values keep the divisions in TryGas finite; a molecular
            // weight outside its window disables the fast path for every call.
            _fastReady = _ppcPsi > 0
                         && _tpcDegR > 0
                         && MolecularWeightWindow.Contains(_molecularWeightGPerMol);
        }
        catch (ArgumentOutOfRangeException)
        {
            // GroupTensionDynesPerCm keeps its default of zero here; GetState does not use it.
            _fastReady = false;
        }
    }

    /// <inheritdoc />
    public VfpFluidState GetState(Pressure p) => State(p, _temperature, _tpr, _dakCoefficients, _lgeTerms);

    /// <inheritdoc />
    public VfpFluidState GetState(Pressure p, Temperature t)
    {
        // Tpr changes with temperature, so the DAK coefficients and LGE terms are rebuilt on each
        // call.
        var tpr = GasReducedTemperature.Tr(t, _tpc);
        return State(p, t, tpr, DranchukAbouKassemCoefficients.At(tpr.Dmnl), LgeTemperatureTerms.At(t, _apparentMolecularWeight));
    }

    private VfpFluidState State(
        Pressure p,
        Temperature temperature,
        GasReducedTemperature tpr,
        DranchukAbouKassemCoefficients coefficients,
        LgeTemperatureTerms lgeTerms)
    {
        var ppr = GasReducedPressure.Pr(p, _ppc);

        // One Z-factor solve feeds density, viscosity, and Bg.
        var z = GasZFactor.ByDranchukAbouKassem(ppr, tpr, coefficients);
        var rhog = GasDensity.Equation(p, temperature, _apparentMolecularWeight, z);
        var ug = GasViscosity.ByLGE(rhog, _apparentMolecularWeight, temperature, lgeTerms);
        var bg = GasVolumeFactor.Bg(p, temperature, z);

        return new VfpFluidState(
            rhog,
            ug,
            _liquidDensity,
            _liquidViscosity,
            _surfaceTension,
            _oilFVF,
            bg,
            _solutionGOR);
    }

    /// <summary>
    /// Fast gas property evaluation on primitive double magnitudes. Returns false when the provider was not ready at construction or when
    /// an input, reduced property, Z-factor, density, viscosity, or gas volume factor falls outside its validation window.
    /// </summary>
    /// <param name="p">Pressure.</param>
    /// <param name="t">Temperature; null supplies the constructor temperature.</param>
    /// <param name="gas">Accepted gas values when this method returns true; otherwise default.</param>
    /// <returns>True when the guarded fast path accepted the inputs and produced valid gas values.</returns>
    internal bool TryGas(Pressure p, Temperature? t, out TraverseGas gas)
    {
        // Assigned first so every false return leaves the out value at default.
        gas = default;

        if (!_fastReady)
        {
            return false;
        }

        // Checked before any division so out-of-window pressures never reach the Z solve.
        var psi = p.Psi;
        if (!PressureWindow.Contains(psi))
        {
            return false;
        }

        double temperatureDegR, tprValue;
        DranchukAbouKassemCoefficients coefficients;
        LgeTemperatureTerms lgeTerms;
        // A null temperature reuses the cached constructor terms and skips the rebuild.
        if (t is null)
        {
            temperatureDegR = _temperatureDegR;
            tprValue = _tprValue;
            coefficients = _dakCoefficients;
            lgeTerms = _lgeTerms;
        }
        else
        {
            temperatureDegR = t.DegR;
            // Written as a negated comparison so NaN is also rejected.
            if (!(temperatureDegR > 0))
            {
                return false;
            }

            // Reduced temperature, e.g. 600 degR / 375 degR = 1.6.
            tprValue = temperatureDegR / _tpcDegR;
            coefficients = DranchukAbouKassemCoefficients.At(tprValue);
            lgeTerms = LgeTemperatureTerms.At(t, _apparentMolecularWeight);
        }

        // The window is applied to both the cached and the supplied temperature.
        if (!TemperatureWindow.Contains(temperatureDegR))
        {
            return false;
        }

        // Reduced pressure, e.g. 2000 psia / 667 psia is about 3.0.
        var pprValue = psi / _ppcPsi;

        // The reduced properties must lie inside their canonical windows.
        if (!ReducedPressureWindow.Contains(pprValue) || !ReducedTemperatureWindow.Contains(tprValue))
        {
            return false;
        }

        // A Z outside its window returns false before it can feed density and Bg.
        var z = GasZFactor.SolveDranchukAbouKassem(pprValue, tprValue, coefficients);
        if (!ZFactorWindow.Contains(z))
        {
            return false;
        }

        // Real-gas density in g/cm3 = 0.0014935 * p(psia) * Mw / (z * T(degR)).
        var densityKgPerM3 = UnitConverter.ConvertFromTo(0.0014935 * psi * _molecularWeightGPerMol / (z * temperatureDegR), "g/cm3", "kg/m3");
        // The density window and the LGE exponent both work in g/cm3.
        var densityGPerCm3 = UnitConverter.ConvertFromTo(densityKgPerM3, "kg/m3", "g/cm3");
        if (!GasDensityWindow.Contains(densityGPerCm3))
        {
            return false;
        }

        // LGE viscosity in centipoise; the terms expect density in g/cm3.
        var viscosityCP = lgeTerms.A * 1e-4 * Math.Exp(lgeTerms.B * Math.Pow(densityGPerCm3, lgeTerms.C));
        if (!GasViscosityWindow.Contains(viscosityCP))
        {
            return false;
        }

        // Bg [RCF/SCF] = 0.0282793 * z * T(degR) / p(psia).
        var volumeFactorRcfPerScf = 0.0282793 * z * temperatureDegR / psi;
        if (!GasVolumeFactorWindow.Contains(volumeFactorRcfPerScf))
        {
            return false;
        }

        // Density is stored in lb/ft3; 55.3 kg/m3 is about 3.45 lb/ft3.
        gas = new TraverseGas(
            UnitConverter.ConvertFromTo(densityKgPerM3, "kg/m3", "lb/ft3"),
            viscosityCP,
            volumeFactorRcfPerScf);
        return true;
    }
}
