/*
 * Holds only string constants, each a dotted name that starts with "PO.ESP." and is grouped under
 * section comments. There is no state, no methods and no required call order. Being const, every
 * value is fixed at compile time and is copied into any assembly that refers to it, so changing a
 * value means rebuilding those assemblies too.
 */
namespace Mimebex.PO.Module.Udf.Category.ESP;




/// <summary>
/// Canonical worksheet function names for ESP UDFs.
/// </summary>
public static class EspFunctionNames
{
    // ── Head ──
    public const string HeadFromPressure = "PO.ESP.Head.FromPressure";
    /// <summary>
    /// The inverse-sounding names differ only in their last segment, so the full string, not a
    /// prefix, is what separates FromPressure from ToPressure.
    /// </summary>
    public const string HeadToPressure = "PO.ESP.Head.ToPressure";
    public const string HeadStatic = "PO.ESP.Head.Static";
    public const string HeadPressureAtDepth = "PO.ESP.Head.PressureAtDepth";

    // ── TDH ──
    public const string Tdh = "PO.ESP.TDH";
    /// <summary>
    /// This value adds one dotted segment to the bare "PO.ESP.TDH" value. The same base-plus-suffix
    /// pattern appears in HydraulicHP.GPM, BEP.Eff and Vdrop.Pct, so matching on a string prefix
    /// would catch more than one name.
    /// </summary>
    public const string TdhFull = "PO.ESP.TDH.Full";
    public const string TdhNetLift = "PO.ESP.TDH.NetLift";
    public const string TdhComponents = "PO.ESP.TDH.Components";

    // ── Hydraulic ──
    public const string HydraulicHp = "PO.ESP.HydraulicHP";
    /// <summary>
    /// Identifiers use Pascal case (Hp, Gpm) while the values keep upper-case segments (HP, GPM).
    /// Derive a value from its identifier and it will not match, since C# string comparison is
    /// case-sensitive by default.
    /// </summary>
    public const string HydraulicHpGpm = "PO.ESP.HydraulicHP.GPM";
    public const string BrakeHp = "PO.ESP.BrakeHP";
    public const string BrakeHpFromRate = "PO.ESP.BrakeHP.FromRate";

    // ── Stages ──
    public const string Stages = "PO.ESP.Stages";
    public const string StagesActual = "PO.ESP.Stages.Actual";

    // ── Pump performance ──
    public const string PumpTotalHead = "PO.ESP.Pump.TotalHead";
    public const string PumpTotalPower = "PO.ESP.Pump.TotalPower";
    public const string PumpEfficiency = "PO.ESP.Pump.Efficiency";
    public const string PumpPdis = "PO.ESP.Pump.Pdis";
    /// <summary>
    /// This value has five segments while HeadStatic has four. Segment counts vary across the
    /// class, so code that splits a value on dots cannot rely on a fixed position for the last
    /// part.
    /// </summary>
    public const string PumpSgMix = "PO.ESP.Pump.SG.Mix";

    // ── Gas ──
    public const string GasQgFree = "PO.ESP.Gas.Qg.Free";
    public const string GasQlTotal = "PO.ESP.Gas.Ql.Total";
    public const string GasVoid = "PO.ESP.Gas.Void";
    public const string GasVoidFull = "PO.ESP.Gas.Void.Full";
    public const string GasRhoMix = "PO.ESP.Gas.RhoMix";
    public const string GasTurpinFactor = "PO.ESP.Gas.Turpin.Factor";
    public const string GasDunbarFactor = "PO.ESP.Gas.Dunbar.Factor";
    public const string GasSepEff = "PO.ESP.Gas.Sep.Eff";
    public const string GasVoidPostSep = "PO.ESP.Gas.Void.PostSep";
    public const string GasRecommendation = "PO.ESP.Gas.Recommendation";

    // ── Pump curve ──
    public const string CurveHead = "PO.ESP.Curve.Head";
    public const string CurveEfficiency = "PO.ESP.Curve.Efficiency";
    public const string CurvePower = "PO.ESP.Curve.Power";
    public const string CurveBep = "PO.ESP.Curve.BEP";
    /// <summary>
    /// The identifier CurveBestEfficiency does not mirror its value, which ends in "BEP.Eff". Look
    /// up the value here rather than inferring it from the constant's name.
    /// </summary>
    public const string CurveBestEfficiency = "PO.ESP.Curve.BEP.Eff";
    public const string CurveOperatingRange = "PO.ESP.Curve.OperatingRange";
    public const string CurveInRange = "PO.ESP.Curve.InRange";
    public const string CurveRangeStatus = "PO.ESP.Curve.Range.Status";
    public const string CurveGenerate = "PO.ESP.Curve.Generate";
    public const string CurveOperatingPoint = "PO.ESP.Curve.OperatingPoint";

    // ── Viscosity ──
    public const string ViscosityCorrectionFactors = "PO.ESP.Viscosity.CorrectionFactors";
    public const string ViscosityHeadCorr = "PO.ESP.Viscosity.Head.Corr";
    public const string ViscosityEffCorr = "PO.ESP.Viscosity.Eff.Corr";
    public const string ViscosityRateCorr = "PO.ESP.Viscosity.Rate.Corr";
    public const string ViscosityQuickFactor = "PO.ESP.Viscosity.Quick.Factor";
    public const string ViscosityRecommendation = "PO.ESP.Viscosity.Recommendation";

    // ── Motor ──
    public const string MotorRequiredHp = "PO.ESP.Motor.RequiredHP";
    public const string MotorAmps = "PO.ESP.Motor.Amps";
    public const string MotorAmpsFromNameplate = "PO.ESP.Motor.Amps.FromNameplate";
    public const string MotorTempRise = "PO.ESP.Motor.Temp.Rise";
    public const string MotorQcool = "PO.ESP.Motor.Qcool";
    public const string MotorLoadFactor = "PO.ESP.Motor.LoadFactor";
    public const string MotorLoadStatus = "PO.ESP.Motor.Load.Status";
    /// <summary>
    /// Another case where identifier and value casing part ways: the identifier ends in Kw, the
    /// value in "PowerKW".
    /// </summary>
    public const string MotorPowerKw = "PO.ESP.Motor.PowerKW";
    public const string MotorEffAtLoad = "PO.ESP.Motor.Eff.AtLoad";
    public const string MotorVNearest = "PO.ESP.Motor.V.Nearest";

    // ── Cable ──
    public const string CableResistance = "PO.ESP.Cable.Resistance";
    public const string CableVdrop = "PO.ESP.Cable.Vdrop";
    public const string CableVdropFull = "PO.ESP.Cable.Vdrop.Full";
    public const string CableVdropPct = "PO.ESP.Cable.Vdrop.Pct";
    public const string CableVdropStatus = "PO.ESP.Cable.Vdrop.Status";
    public const string CableMinSize = "PO.ESP.Cable.MinSize";
    public const string CablePowerLoss = "PO.ESP.Cable.PowerLoss";
    public const string CablePowerLossPct = "PO.ESP.Cable.PowerLoss.Pct";
    public const string CableVsurface = "PO.ESP.Cable.Vsurface";
    public const string CableVmotor = "PO.ESP.Cable.Vmotor";
    public const string CableTemperature = "PO.ESP.Cable.Temperature";
    /// <summary>
    /// Each value in the shown class is distinct. Adding a constant with a value already in use
    /// would give two identifiers the same string, and the compiler would not flag it.
    /// </summary>
    public const string CableCrossSection = "PO.ESP.Cable.CrossSection";

    // ── System + Nodal ──
    public const string SystemCurve = "PO.ESP.System.Curve";
    public const string SystemHfric = "PO.ESP.System.Hfric";
    public const string SystemOperatingPoint = "PO.ESP.System.OperatingPoint";
    public const string NodalIpr = "PO.ESP.Nodal.IPR";
    public const string NodalAof = "PO.ESP.Nodal.AOF";
    public const string NodalDesignCheck = "PO.ESP.Nodal.DesignCheck";
    public const string NodalDrawdown = "PO.ESP.Nodal.Drawdown";
    public const string NodalSubmergence = "PO.ESP.Nodal.Submergence";

    // ── Catalogue + Nodal ──
    public const string CurveCatalogueRange = "PO.ESP.Curve.CatalogueRange";
    /// <summary>
    /// This value sits under the "Catalogue + Nodal" heading, yet the preceding CurveCatalogueRange
    /// begins with "PO.ESP.Curve". Section headings are comments only and do not decide a value's
    /// prefix.
    /// </summary>
    public const string NodalMinPumpDepth = "PO.ESP.Nodal.MinPumpDepth";
    public const string NodalPsuction = "PO.ESP.Nodal.Psuction";
}
