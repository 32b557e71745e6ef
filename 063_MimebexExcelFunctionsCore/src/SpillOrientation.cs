/*
 * Lists two orientations, Vertical and Horizontal.
 */
namespace Mimebex.Excel.Functions.Core;

public enum SpillOrientation
{
    /// <summary>
    /// Value zero, so default(SpillOrientation) is Vertical.
    /// </summary>
    Vertical, 
    Horizontal
}
