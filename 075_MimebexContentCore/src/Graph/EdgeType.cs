/*
 * Lists five kinds of relation edge, each with an explicit integer value.
 */
namespace Mimebex.Content.Core.Graph;

public enum EdgeType
{
    FunctionReference = 0,
    HubAffinity = 1,
    TagAffinity = 2,
    Structural = 3,
    FacetAffinity = 4,
}
