using Mimebex.XllExpress.Extensibility.Ribbon.Models;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Builder for configuring ribbon UI elements (groups, buttons, menus).
/// </summary>
public interface IRibbonBuilder
{
    /// <summary>
    /// Adds a group to the specified ribbon tab.
    /// </summary>
    /// <param name="tabId">The tab identifier (e.g., "TabHome", "TabInsert").</param>
    /// <param name="group">The ribbon group to add.</param>
    /// <param name="position">Position where to insert the group (default: AtEnd).</param>
    /// <param name="referenceGroupId">Reference group ID for relative positioning (Before/After).</param>
    /// <returns>This builder for chaining.</returns>
    IRibbonBuilder AddGroupToTab( string tabId, RibbonGroup group,
        RibbonPosition position = RibbonPosition.AtEnd, string? referenceGroupId = null );

    /// <summary>
    /// Adds a button to the specified ribbon group (classic Add-In).
    /// </summary>
    /// <param name="groupId">The group identifier (e.g., "GroupHome", "AppendToGroup:GroupHome").</param>
    /// <param name="button">The ribbon button to add.</param>
    /// <param name="position">Position where to insert the button (default: AtEnd).</param>
    /// <param name="referenceButtonId">Reference button ID for relative positioning (Before/After).</param>
    /// <returns>This builder for chaining.</returns>
    IRibbonBuilder AddButtonToGroup( string groupId, RibbonButton button,
        RibbonPosition position = RibbonPosition.AtEnd, string? referenceButtonId = null );

    /// <summary>
    /// Adds a dropdown menu to the specified ribbon group (classic Add-In).
    /// </summary>
    /// <param name="groupId">The group identifier (e.g., "GroupHome", "AppendToGroup:GroupHome").</param>
    /// <param name="menu">The ribbon menu to add.</param>
    /// <param name="position">Position where to insert the menu (default: AtEnd).</param>
    /// <param name="referenceItemId">Reference item ID for relative positioning (Before/After).</param>
    /// <returns>This builder for chaining.</returns>
    IRibbonBuilder AddMenuToGroup( string groupId, RibbonMenu menu,
        RibbonPosition position = RibbonPosition.AtEnd, string? referenceItemId = null );
}

/// <summary>
/// Position for inserting ribbon items.
/// </summary>
public enum RibbonPosition
{
    /// <summary>
    /// Insert at the beginning.
    /// </summary>
    AtStart,

    /// <summary>
    /// Insert at the end (default).
    /// </summary>
    AtEnd,

    /// <summary>
    /// Insert before the specified reference item.
    /// </summary>
    Before,

    /// <summary>
    /// Insert after the specified reference item.
    /// </summary>
    After
}
