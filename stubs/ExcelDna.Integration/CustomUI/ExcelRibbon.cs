// Stand-in for Excel-DNA's ribbon types (ExcelDna.Integration.CustomUI.ExcelRibbon, IRibbonUI,
// IRibbonControl), which no registry here serves. Excel cannot run here: no ribbon is shown, and
// there is no .dna file, so the base class has no ribbon XML and no packed images of its own.
namespace ExcelDna.Integration.CustomUI;

/// <summary>The ribbon Excel hands to the onLoad callback; used to have controls redrawn.</summary>
public interface IRibbonUI
{
    void Invalidate();

    void InvalidateControl(string controlID);
}

/// <summary>The control a ribbon callback is made for.</summary>
public interface IRibbonControl
{
    string Id { get; }

    string Tag { get; }
}

public class ExcelRibbon
{
    /// <summary>The ribbon XML for <paramref name="ribbonID"/>; none without a .dna file.</summary>
    public virtual string? GetCustomUI(string ribbonID) => null;

    /// <summary>An image the ribbon XML names; none is packed without a .dna file.</summary>
    public virtual object? LoadImage(string imageId) => null;
}
