using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Mimebex.UnitsOfMeasure.Utilities;

/// <summary>
/// Access to resources embedded in the library.
/// </summary>
public static class EmbeddedResources
{
    /// <summary>
    /// Default units and quantities defined in an Xml file
    /// </summary>
    public static XmlDocument DefaultUnitLibrary => GetXmlDoc(GetResourceString("Mimebex.UnitsOfMeasure.Resources.Xmls.DefaultUnitLibrary.xml"));

    /// <summary>
    /// Unit library for UI defined in an Xml file
    /// </summary>
    public static XmlDocument UiUnitLibrary => GetXmlDoc(GetResourceString("Mimebex.UnitsOfMeasure.Resources.Xmls.UiUnitLibrary.xml"));

    /// <summary>
    /// Schema definition for UnitsOfMeasureLibrary defined in an Xsd file
    /// </summary>
    public static XmlSchema UnitsOfMeasureLibrary => GetXmlSchema(GetResourceString("Mimebex.UnitsOfMeasure.Resources.Xsds.UnitsOfMeasureLibrary.xsd"));

    /// <summary>
    /// Returns the default UnitLibrary XML as raw string
    /// </summary>
    public static string DefaultUnitLibraryXml => GetResourceString("Mimebex.UnitsOfMeasure.Resources.Xmls.DefaultUnitLibrary.xml");

    private static XmlSchema GetXmlSchema(string content)
    {
        using var reader = new StringReader(content);

        // Any schema error or warning is rethrown instead of collected, so a bad schema fails on
        // property access.
        return XmlSchema.Read(reader, (sender, args) => throw args.Exception);
    }

    private static XmlDocument GetXmlDoc(string content)
    {
        // Each property access reads and parses the resource anew, so every caller gets its own
        // document.
        var xmlDoc = new XmlDocument();

        xmlDoc.LoadXml(content);

        return xmlDoc;
    }

    private static string GetResourceString(string name)
    {
        // The name must match the embedded resource path exactly, or the stream comes back null.
        return StreamToString(typeof(EmbeddedResources).GetTypeInfo().Assembly.GetManifestResourceStream(name));
    }

    private static string StreamToString(Stream? stream)
    {
        // A null stream throws here rather than yielding an empty string.
        stream!.Position = 0;
        // Enforce UTF-8 so unit symbols read back exactly as they were written,
        // regardless of host code page.
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }
}
