using System.Reflection;
using System.Xml;

namespace Mimebex.Excel.Functions.Core;

/// <summary>
/// Provides XML documentation for assemblies and their members.
/// </summary>
public interface IXmlDocumentationProvider
{
    /// <summary>
    /// Gets the XML documentation element for the specified method.
    /// </summary>
    /// <param name="methodInfo">The method information.</param>
    /// <returns>The XML element containing the member's documentation, or <c>null</c> when no documentation is available.</returns>
    XmlElement? GetXmlFromMember(MethodInfo methodInfo);
}
