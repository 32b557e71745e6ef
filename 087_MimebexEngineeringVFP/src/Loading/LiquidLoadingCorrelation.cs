namespace Mimebex.Engineering.VFP.Loading;

/// <summary>
/// Liquid loading correlation.
/// </summary>
public enum LiquidLoadingCorrelation
{
    /// <summary>Turner model.</summary>
    Turner,
    /// <summary>Coleman model.</summary>
    Coleman
}
