/*
 * Builds the ribbon description: one tab holding two groups, with load, image and visibility
 * handlers given as callback name strings.
 */
using Mimebex.XllExpress.Extensibility.Ribbon.Models;

namespace Mimebex.PO.Addin.Factories;

public sealed class VelneBexRibbonFactory
{
    public RibbonCustomUI Build()
    {
        var ribbon = new RibbonCustomUI
        {
            OnLoad = "OnLoad",
            LoadImage = "LoadImage"
        };

        var tab = new RibbonTab("VelneBexTab", "VelneBex");

        // The Library group is added first, so it comes before Tools on the tab. Its id is
        // ToolsGroup, while the Tools group's id is ToolsPanelGroup.
        var toolsGroup = CreateLibraryGroup();
        tab.AddGroup(toolsGroup);

        var toolsPanelGroup = CreateToolsGroup();
        tab.AddGroup(toolsPanelGroup);


        ribbon.AddTab(tab);

        return ribbon;
    }

    private static RibbonGroup CreateLibraryGroup()
    {
        return new RibbonGroup("ToolsGroup", "Library")
        {
            GetVisible = "GetVisible"
        };
    }

    private static RibbonGroup CreateToolsGroup()
    {
        return new RibbonGroup("ToolsPanelGroup", "Tools")
        {
            GetVisible = "GetVisible"
        };
    }

}
