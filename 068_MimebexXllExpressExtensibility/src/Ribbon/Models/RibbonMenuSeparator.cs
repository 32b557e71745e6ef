using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;

/// <summary>
/// Represents a horizontal menu separator element that separates items inside a submenu.
/// Unlike RibbonSeparator (vertical, inside a group), this element uses the <c>menuSeparator</c>
/// RibbonX element with an optional Title attribute displayed as a section header.
/// </summary>
public class RibbonMenuSeparator : IRibbonItem
{
    /// <summary>
    /// Creates a new menu separator with the specified unique identifier.
    /// </summary>
    public RibbonMenuSeparator(string id)
    {
        // Only the id is required. Without a Title this serializes as a plain rule.
        Id = id ?? throw new ArgumentNullException(nameof(id));
    }

    /// <summary>
    /// Unique identifier for this menu separator.
    /// Should be unique within the menu.
    /// Convention uses lowerCamelCase with no category prefix.
    /// Example: "grpClockSpotSep1" not "sepClockSpot".
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Optional display text rendered as a section header above the separator line.
    /// Omit for a plain horizontal rule with no text.
    /// </summary>
    public string? Title { get; set; }

    /// <inheritdoc/>
    public XElement ToXml(XNamespace ns)
    {
        // The element name is menuSeparator, so it belongs inside menus and context menus, not
        // directly in a group.
        var element = new XElement(ns + "menuSeparator", new XAttribute("id", Id));

        // An empty Title is treated like null and no title attribute is written.
        if (!string.IsNullOrEmpty(Title))
        {
            element.Add(new XAttribute("title", Title));
        }

        return element;
    }
}
