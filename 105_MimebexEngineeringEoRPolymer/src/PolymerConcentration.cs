/*
 * Stores a polymer concentration in kg/m3 and converts to ppm and weight percent by assuming a
 * solution density of 1000 kg/m3, so 1 kg/m3 is 1000 ppm and 0.1 wt%.
 */
using Mimebex.Engineering.Core.Measures;

namespace Mimebex.Engineering.EoR.Polymer;

public sealed class PolymerConcentration : MeasureBase
{
    public const double DiluteAqueousDensityKgPerM3 = 1000.0;

    private PolymerConcentration(double kgPerM3)
        : base(kgPerM3, "kg/m3")
    {
    }

    public static PolymerConcentration FromKgPerM3(double value) => new(value);

    /// <summary>
    /// 500 ppm gives 0.5 kg/m3; Ppm multiplies back by the same constant.
    /// </summary>
    public static PolymerConcentration FromPpm(double ppm) => new(ppm / DiluteAqueousDensityKgPerM3);

    public static PolymerConcentration FromWeightPercent(double weightPercent) => new(weightPercent * 10.0);

    public double KgPerM3 => Value;

    public double Ppm => Value * DiluteAqueousDensityKgPerM3;

    public double WeightPercent => Value / 10.0;
}
