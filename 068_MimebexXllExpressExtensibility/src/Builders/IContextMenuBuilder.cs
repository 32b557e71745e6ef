using Mimebex.XllExpress.Extensibility.Ribbon.Models;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Builder for configuring context menus (cell context menu, Task Pane context menu, etc.).
/// </summary>
public interface IContextMenuBuilder
{
    /// <summary>
    /// Adds an item to the specified context menu.
    /// </summary>
    /// <param name="contextMenuId">The context menu identifier.</param>
    /// <param name="item">The ribbon item to add (button or checkbox).</param>
    /// <returns>This builder for chaining.</returns>
    IContextMenuBuilder AddItemToContextMenu( string contextMenuId, IRibbonItem item );

    /// <summary>
    /// Adds a submenu to the specified context menu.
    /// </summary>
    /// <param name="contextMenuId">The context menu identifier.</param>
    /// <param name="menu">The ribbon menu to add as a submenu.</param>
    /// <returns>This builder for chaining.</returns>
    IContextMenuBuilder AddSubmenuToContextMenu( string contextMenuId, RibbonMenu menu );
}
