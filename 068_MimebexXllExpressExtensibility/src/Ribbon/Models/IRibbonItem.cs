using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;

/// <summary>
/// Represents a ribbon or menu item that can be serialized to OfficeCreatorFor XML.
/// </summary>
public interface IRibbonItem
{
    /// <summary>
    /// Gets the unique identifier for this item.
    /// </summary>
    string Id { get; }

    /// <summary>
    /// Gets the XML element representation of this item for RibbonX.
    /// </summary>
    /// <param name="ns">The OfficeCreatorFor XML namespace to use for element creation.</param>
    /// <returns>An XML element for this item.</returns>
    XElement ToXml( XNamespace ns );
}
