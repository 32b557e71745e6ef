namespace Mimebex.PO.Module.LasImport.Models;

/// <summary>
/// The kind of node displayed in the LAS structure tree.
/// </summary>
public enum LasNodeType
{
    /// <summary>
    /// Explicit values keep each kind's number fixed if members are reordered.
    /// </summary>
    File = 0,
    WellHeader = 1,
    Curves = 2,
    Header = 3,
    Curve = 4,
}
