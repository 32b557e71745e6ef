/*
 * Named outcomes a unit check can report, with None as the default.
 */
namespace Mimebex.UnitsOfMeasure;

public enum UnitVerdict
{
    None,
    Resolved,
    Exempt,
    Quantity,
    Unresolved,
    Ambiguous,
    NeedsBracketing,
    Unclassified,
    NotAUnit,
}
