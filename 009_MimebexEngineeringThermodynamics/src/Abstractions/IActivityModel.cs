namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>
/// A liquid activity-coefficient model: the reduced excess Gibbs energy gᴱ/RT, its temperature
/// derivatives and ln γᵢ, at temperature in K and mole fractions z.
/// </summary>
public interface IActivityModel
{
    double ExcessGibbsOverRT(double temperature, double[] z);

    double DExcessGibbsOverRTByDT(double temperature, double[] z);

    double D2ExcessGibbsOverRTByDT2(double temperature, double[] z);

    void FillLnGamma(double temperature, double[] z, Span<double> lnGamma);
}
