using System.Collections.Generic;

namespace Mimebex.Engineering.Process.Flowsheet;

/// <summary>
/// The mixed tear set of one cyclic component: ordinary material edges and
/// dependency-only set links share one minimum feedback arc set.
/// </summary>
internal readonly record struct TearPlan(
    List<FlowsheetEdge> Streams,
    HashSet<string> Links)
{
}
