using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Serialization;
using Mimebex.Engineering.Thermodynamics.Models;

namespace Mimebex.Engineering.Thermodynamics.Eos.Kij;

/// <summary>
/// The coefficient set for one (pair, source) tuple.
/// </summary>
/// <remarks>
/// <c>Delta0</c>, <c>Delta1</c> and <c>Delta2</c> are index-parallel.
/// </remarks>
public sealed record KijCoefficientSet(
    string Pair,
    string Provenance,
    ImmutableArray<double> Delta0,
    ImmutableArray<double> Delta1,
    ImmutableArray<double> Delta2);
