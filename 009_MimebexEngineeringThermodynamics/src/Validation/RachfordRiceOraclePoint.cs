/*
 * A reference case holding K-values, feed Z and the expected vapour fraction V.
 */
namespace Mimebex.Engineering.Thermodynamics.Validation;

public sealed record RachfordRiceOraclePoint(
    string Source,
    string SourceVersion,
    double[] K,
    double[] Z,
    double V);
