namespace Mimebex.Cmg.Io.Sr3.Internal;

/// <summary>Group names inside the SR3 container.</summary>
internal static class Sr3Paths
{
    /// <summary>The <c>TimeSeries</c> sub-group of a category: WELLS, GROUPS, SECTORS or LAYERS.</summary>
    internal static string Group(Sr3Category category) => category switch
    {
        Sr3Category.Wells => "WELLS",
        Sr3Category.Groups => "GROUPS",
        Sr3Category.Sectors => "SECTORS",
        Sr3Category.Layers => "LAYERS",
        _ => throw new ArgumentOutOfRangeException(nameof(category), category, null),
    };
}
