/*
 * A reference saturation point: mixture Z, kind, expected T and P, with source, path and optional
 * EOS.
 */
namespace Mimebex.Engineering.Thermodynamics.Validation;

public sealed record SaturationOraclePoint(
    string Source,
    string SourceVersion,
    string Path,
    string? Eos,
    string[] ComponentNames,
    double[] Z,
    SaturationOracleKind Kind,
    double T,
    double P,
    string Notes);
