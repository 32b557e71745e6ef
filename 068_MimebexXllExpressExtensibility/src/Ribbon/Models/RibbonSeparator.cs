using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;

/// <summary>
/// Represents a vertical menu separator element that visually separates menu items or Ribbon controls.
/// Contains no composition logic or icon resolution. Separators are identified by stable Id.
/// </summary>
public class RibbonSeparator : IRibbonItem
{
    /// <summary>
    /// Creates a new separator with the specified unique identifier.
    /// </summary>
    public RibbonSeparator(string id)
    {
        // Only the id is mandatory. The element carries no other attributes.
        Id = id ?? throw new ArgumentNullException(nameof(id));
    }

    /// <summary>
    /// Unique identifier for this separator. Should be unique within the Ribbon UI schema.
    /// Convention uses lowerCamelCase with no category prefix.
    /// Example: "grpSeparator1" not "separator1".
    /// </summary>
    public string Id { get; }

    /// <inheritdoc/>
    public XElement ToXml(XNamespace ns)
    {
        // Writes the group-level separator element. Inside menus, RibbonMenuSeparator is the
        // matching type.
        return new XElement(ns + "separator",
            new XAttribute("id", Id));
    }
}
