using System.Collections.Generic;
using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;

/// <summary>
/// Represents a Ribbon box element — a container that holds one or more
/// ribbon controls and can be styled as a horizontal or vertical stack.
/// </summary>
/// <remarks>
/// <para>
/// RibbonX does not allow controls directly inside a group; controls must be wrapped in a
/// box or box-style element. Use <c>boxStyle="horizontal"</c> to arrange controls side-by-side
/// or <c>boxStyle="vertical"</c> (the default) to arrange them in a column.
/// </para>
/// </remarks>
public class RibbonBox : IRibbonItem
{
    /// <summary>Creates a new box with the specified unique identifier.</summary>
    public RibbonBox(string id)
    {
        // Only the id is required; without BoxStyle the box serializes with nothing but its id and
        // children.
        Id = id ?? throw new ArgumentNullException(nameof(id));
    }

    /// <summary>
    /// Unique identifier for this box.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Box style: <c>"horizontal"</c> or <c>"vertical"</c>.
    /// Null uses the RibbonX default (vertical).
    /// </summary>
    public string? BoxStyle { get; set; }

    /// <summary>
    /// Child ribbon items contained in this box. Add controls directly — do not wrap
    /// nested boxes unless you intentionally need a nested layout row.
    /// </summary>
    public List<IRibbonItem> Items { get; } = [];

    /// <summary>
    /// Adds a ribbon item to this box.
    /// </summary>
    /// <returns>This instance for fluent chaining.</returns>
    public RibbonBox AddItem(IRibbonItem item)
    {
        Items.Add(item);
        return this;
    }

    /// <inheritdoc/>
    public XElement ToXml(XNamespace ns)
    {
        var boxElement = new XElement(ns + "box",
            new XAttribute("id", Id));

        // Both null and empty omit boxStyle and leave the schema default. Any other string is
        // written as given, without a check against horizontal or vertical.
        if (!string.IsNullOrEmpty(BoxStyle))
        {
            boxElement.Add(new XAttribute("boxStyle", BoxStyle));
        }

        // Children are written in list order with the same namespace. A nested box recurses into
        // its own ToXml.
        foreach (var item in Items)
        {
            boxElement.Add(item.ToXml(ns));
        }

        return boxElement;
    }
}
