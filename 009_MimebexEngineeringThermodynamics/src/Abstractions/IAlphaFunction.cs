namespace Mimebex.Engineering.Thermodynamics.Abstractions;

/// <summary>
/// The temperature function α(T) of a cubic equation of state, per component, with its first and
/// second temperature derivatives. Tc and omega are indexed together.
/// </summary>
public interface IAlphaFunction
{
    string Name { get; }

    double[] Alpha(double T, double[] Tc, double[] omega);

    double[] DAlphaDT(double T, double[] Tc, double[] omega);

    double[] D2AlphaDT2(double T, double[] Tc, double[] omega);
}
