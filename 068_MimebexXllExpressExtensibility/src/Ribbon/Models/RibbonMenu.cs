using System.Collections.Generic;
using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;

/// <summary>
/// Represents a Ribbon menu element - an expandable container that contains buttons and nested submenus.
/// Contains no composition logic or icon resolution. Menus are identified by stable Id.
/// </summary>
public class RibbonMenu : IRibbonItem
{
    /// <summary>Creates a new menu with the specified unique identifier and display label.</summary>
    public RibbonMenu(string id, string label)
    {
        // Both id and label are required and fixed after construction, so a menu always serializes
        // both.
        Id = id ?? throw new ArgumentNullException(nameof(id));
        Label = label ?? throw new ArgumentNullException(nameof(label));
    }

    /// <summary>
    /// Unique identifier for this menu. Should be unique within the Ribbon UI schema.
    /// Convention uses lowerCamelCase with no category prefix.
    /// Example: "importExport" not "mnuImportExport".
    /// </summary>
    public string Id { get; }

    /// <summary>Display text shown in the menu header. Required.</summary>
    public string Label { get; }

    /// <summary>
    /// Office built-in image identifier for this menu (e.g., "FileSave", "PrintPreviewExcel").
    /// Preferred over custom image assets to reduce maintenance and align with Excel visual design system.
    /// </summary>
    public string? ImageMso { get; set; }

    /// <summary>
    /// Custom image asset identifier. Alternative to ImageMso; use only if ImageMso unavailable.
    /// </summary>
    public string? Image { get; set; }

    /// <summary>
    /// Size of the menu: "normal", "large". Defaults to normal. Large is used to ensure Ribbon visibility.
    /// </summary>
    public string? Size { get; set; }

    /// <summary>True to show menu label; false to hide. Defaults to true.</summary>
    public bool? ShowLabel { get; set; }

    /// <summary>Text shown on screen tip hover. Overrides label if specified.</summary>
    public string? Screentip { get; set; }

    /// <summary>Text shown on super tip hover. Overrides label and screentip if specified.</summary>
    public string? Supertip { get; set; }

    /// <summary>
    /// Method name to call for dynamic screentip content.
    /// Receives control, ref string returnedVal (required pattern: ref string returnedVal).
    /// </summary>
    public string? GetScreentip { get; set; }

    /// <summary>
    /// Method name to call for dynamic supertip content.
    /// Receives control, ref string returnedVal (required pattern: ref string returnedVal).
    /// </summary>
    public string? GetSupertip { get; set; }

    /// <summary>Callback method name to determine visibility dynamically. Returns bool.</summary>
    public string? GetVisible { get; set; }

    /// <summary>Callback method name to determine enabled state dynamically. Returns bool.</summary>
    public string? GetEnabled { get; set; }

    /// <summary>Keyboard shortcut key for the menu (e.g., "F", "P", "Z").</summary>
    public string? Keytip { get; set; }

    /// <summary>
    /// Child menu items (buttons, nested menus, separators) in this menu, in display order.
    /// </summary>
    public List<IRibbonItem> Items { get; } = [];

    /// <summary>
    /// Adds a button to this submenu.
    /// </summary>
    /// <returns>This instance for fluent chaining.</returns>
    public RibbonMenu AddButton(RibbonButton button)
    {
        // The typed adders restrict what enters through them. Items is a public list, so other
        // item types can still be added directly.
        Items.Add(button);
        return this;
    }

    /// <summary>
    /// Adds a submenu separator to this menu.
    /// </summary>
    /// <returns>This instance for fluent chaining.</returns>
    public RibbonMenu AddSeparator(RibbonMenuSeparator separator)
    {
        // Menus take RibbonMenuSeparator (menuSeparator element), not the group-level
        // RibbonSeparator.
        Items.Add(separator);
        return this;
    }

    /// <summary>
    /// Adds a non-interactive label control to this menu.
    /// </summary>
    /// <returns>This instance for fluent chaining.</returns>
    public RibbonMenu AddLabelControl(RibbonLabelControl labelControl)
    {
        Items.Add(labelControl);
        return this;
    }

    /// <summary>
    /// Adds a nested submenu (same as RibbonMenu type) to this menu.
    /// </summary>
    /// <returns>This instance for fluent chaining.</returns>
    public RibbonMenu AddSubmenu(RibbonMenu menu)
    {
        // The same menu instance can be added more than once, including to itself. ToXml would
        // then recurse without end.
        Items.Add(menu);
        return this;
    }

    /// <inheritdoc/>
    public XElement ToXml(XNamespace ns)
    {
        // id and label are written unconditionally, even when dynamic tips or visibility callbacks
        // are set.
        var menuElement = new XElement(ns + "menu",
            new XAttribute("id", Id),
            new XAttribute("label", Label));

        // Each optional string is written only when non-empty.
        AddOptionalAttribute(menuElement, "imageMso", ImageMso);
        AddOptionalAttribute(menuElement, "image", Image);
        AddOptionalAttribute(menuElement, "size", Size);
        AddOptionalAttribute(menuElement, "screentip", Screentip);
        AddOptionalAttribute(menuElement, "supertip", Supertip);
        AddOptionalAttribute(menuElement, "getScreentip", GetScreentip);
        AddOptionalAttribute(menuElement, "getSupertip", GetSupertip);
        AddOptionalAttribute(menuElement, "getVisible", GetVisible);
        AddOptionalAttribute(menuElement, "getEnabled", GetEnabled);
        AddOptionalAttribute(menuElement, "keytip", Keytip);

        // Null omits showLabel; true and false are written in lowercase.
        if (ShowLabel.HasValue)
        {
            menuElement.Add(new XAttribute("showLabel", ShowLabel.Value.ToString().ToLowerInvariant()));
        }

        // Children are serialized after the menu's own attributes, in insertion order, recursing
        // into nested submenus.
        foreach (var item in Items)
        {
            menuElement.Add(item.ToXml(ns));
        }

        return menuElement;
    }

    /// <summary>
    /// Skips both null and empty strings.
    /// </summary>
    private static void AddOptionalAttribute(XElement element, string name, string? value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            element.Add(new XAttribute(name, value));
        }
    }
}
