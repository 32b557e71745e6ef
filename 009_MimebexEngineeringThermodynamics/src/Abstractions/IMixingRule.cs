namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>
/// A mixing rule of a cubic equation of state: the mixture attractive parameter a_m and co-volume
/// b_m from the component a and b, with the temperature derivatives of a_m and the reduced partial
/// molar parameters used for the fugacity coefficients.
/// </summary>
public interface IMixingRule
{
    string Name { get; }

    double Am(double temperature, double[] z, double[] a, double[] b, double[,]? kij);

    double Bm(double temperature, double[] z, double[] a, double[] b);

    double DAmDT(double temperature, double[] z, double[] a, double[] b, double[] daDT, double[,]? kij);

    double D2AmDT2(double temperature, double[] z, double[] a, double[] b, double[] daDT, double[] d2aDT2,
        double[,]? kij);

    /// <summary>Fills ā_i/a_m and b̄_i/b_m, the partial molar parameters over the mixture ones.</summary>
    void FillCompositionDerivatives(double temperature, double[] z, double[] a, double[] b, double[,]? kij,
        double am, double bm, Span<double> aBarOverAm, Span<double> bBarOverBm);
}
