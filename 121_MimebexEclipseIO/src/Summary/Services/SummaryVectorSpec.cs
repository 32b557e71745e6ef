#region using directives


#endregion

namespace Mimebex.Eclipse.IO.Summary.Services;

/// <summary>
/// A summary vector as an item code (e.g. GOPR, WWCT), an item identifier (e.g. a group or
/// well name), where known a vector index (num), and for cell vectors the IJK cell address.
/// </summary>
public readonly record struct SummaryVectorSpec(string Name, string Identifier,
int? Num, int? CellI = null, int? CellJ = null, int? CellK = null)
{
    /// <summary>
    /// Whether the vector is addressed by cell.
    /// </summary>
    public bool IsCell => CellI is not null;

    /// <summary>
    /// The text form e.g. GOPR:P1, WWCT:PROD01:2, RPR::3 or BPR:10,12,9.
    /// </summary>
    public override string ToString()
    => IsCell ? $"{Name}:{CellI.Value},{CellJ.Value},{CellK.Value}"
    : Num switch
    {
        not null when Identifier is object => $"{Name}:{Identifier}:{Num}",

        not null => $"{Name}::{Num}",
        null when Identifier is null => Name,
        _ => $"{Name}:{Identifier}"
    };
}
