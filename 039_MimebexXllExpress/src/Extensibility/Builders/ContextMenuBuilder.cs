/*
 * Collects item and submenu registrations for built-in Office context menus and later writes them
 * into a RibbonCustomUI. AddItemToContextMenu and AddSubmenuToContextMenu only validate and record
 * a pair of context menu id and control, and return the builder for chaining. Nothing touches a
 * RibbonCustomUI until ApplyTo runs. ApplyTo replays the recorded pairs and uses
 * GetOrCreateContextMenu to find a RibbonContextMenu whose IdMso matches the id, or to create and
 * add one.
 */
using Microsoft.Extensions.Logging;
using Mimebex.XllExpress.Extensibility.Ribbon.Models;

namespace Mimebex.XllExpress.Extensibility.Builders;

/// <summary>
/// Mutable builder for registering items and submenus on existing Office context menus.
/// </summary>
public class ContextMenuBuilder : IContextMenuBuilder
{
    private readonly ILogger<ContextMenuBuilder>? _logger;
    /// <summary>
    /// Registrations are kept in call order within each list. Items and submenus are held in
    /// separate lists, and that split decides their final order in ApplyTo.
    /// </summary>
    private readonly List<ContextMenuItemRegistration> _itemRegistrations = [];
    private readonly List<ContextMenuSubmenuRegistration> _submenuRegistrations = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="ContextMenuBuilder"/> class.
    /// </summary>
    public ContextMenuBuilder(ILogger<ContextMenuBuilder>? logger = null)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public IContextMenuBuilder AddItemToContextMenu(string contextMenuId, IRibbonItem item)
    {
        // A null id throws ArgumentNullException and an empty id throws ArgumentException before
        // anything is recorded, so an invalid call leaves the builder unchanged.
        ArgumentException.ThrowIfNullOrEmpty(contextMenuId);
        ArgumentNullException.ThrowIfNull(item);

        _itemRegistrations.Add(new(contextMenuId, item));
        _logger?.LogDebug("Registered item for context menu {ContextMenuId}", contextMenuId);

        return this;
    }

    /// <inheritdoc />
    public IContextMenuBuilder AddSubmenuToContextMenu(string contextMenuId, RibbonMenu menu)
    {
        ArgumentException.ThrowIfNullOrEmpty(contextMenuId);
        ArgumentNullException.ThrowIfNull(menu);

        _submenuRegistrations.Add(new(contextMenuId, menu));
        _logger?.LogDebug("Registered submenu {MenuId} for context menu {ContextMenuId}", menu.Id, contextMenuId);

        return this;
    }

    /// <summary>
    /// Gets a value indicating whether any context menu registrations have been added.
    /// </summary>
    public bool HasRegistrations => _itemRegistrations.Count > 0 || _submenuRegistrations.Count > 0;

    /// <summary>
    /// Applies all registered items and submenus to the specified RibbonCustomUI.
    /// </summary> 
    public void ApplyTo(RibbonCustomUI customUI)
    {
        ArgumentNullException.ThrowIfNull(customUI);

        foreach (var registration in _itemRegistrations)
        {
            ApplyItemRegistration(customUI, registration);
        }

        foreach (var registration in _submenuRegistrations)
        {
            ApplySubmenuRegistration(customUI, registration);
        }

        _logger?.LogDebug(
            "Applied {ItemCount} items and {SubmenuCount} submenus to context menus",
            _itemRegistrations.Count,
            _submenuRegistrations.Count);
    }

    private void ApplyItemRegistration(RibbonCustomUI customUI, ContextMenuItemRegistration registration)
    {
        var contextMenu = GetOrCreateContextMenu(customUI, registration.ContextMenuId);
        contextMenu.Items.Add(registration.Item);
    }

    private void ApplySubmenuRegistration(RibbonCustomUI customUI, ContextMenuSubmenuRegistration registration)
    {
        var contextMenu = GetOrCreateContextMenu(customUI, registration.ContextMenuId);
        contextMenu.Items.Add(registration.Menu);
    }

    private RibbonContextMenu GetOrCreateContextMenu(RibbonCustomUI customUI, string idMso)
    {
        // Matches IdMso with ordinal, case-sensitive string equality and takes the first match.
        var existing = customUI.ContextMenus.FirstOrDefault(cm => cm.IdMso == idMso);

        if (existing != null)
        {
            return existing;
        }

        var newContextMenu = new RibbonContextMenu(idMso);
        customUI.AddContextMenu(newContextMenu);
        _logger?.LogDebug("Created new context menu for {IdMso}", idMso);

        return newContextMenu;
    }

    private sealed record ContextMenuItemRegistration(string ContextMenuId, IRibbonItem Item);

    private sealed record ContextMenuSubmenuRegistration(string ContextMenuId, RibbonMenu Menu);
}
