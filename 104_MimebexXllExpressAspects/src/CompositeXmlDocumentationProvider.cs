using System.Reflection;
using Mimebex.Excel.Functions.Core;

namespace Mimebex.XllExpress.Aspects;

/// <summary>
/// An <see cref="IXmlDocumentationProvider"/> that composes documentation from multiple
/// providers, querying each in order until one returns the XML for a given method.
/// </summary>
public class CompositeXmlDocumentationProvider : IXmlDocumentationProvider
{
    /// <summary>
    /// The order of this list is the lookup priority; the first provider added is asked first.
    /// </summary>
    private readonly List<IXmlDocumentationProvider> _providers = [];

    /// <summary>
    /// Initializes a new instance with no providers. Use <see cref="Add"/> to register providers.
    /// </summary>
    public CompositeXmlDocumentationProvider()
    {
    }

    /// <summary>
    /// Initializes a new instance with the specified providers.
    /// </summary>
    /// <param name="providers">The providers to consult, in priority order.</param>
    public CompositeXmlDocumentationProvider(params IXmlDocumentationProvider[] providers)
    {
        _providers.AddRange(providers);
    }

    /// <summary>
    /// Adds a provider to the end of the consultation chain.
    /// </summary>
    /// <param name="provider">The provider to add.</param>
    /// <returns>This instance, for fluent chaining.</returns>
    public CompositeXmlDocumentationProvider Add(IXmlDocumentationProvider provider)
    {
        ArgumentNullException.ThrowIfNull(provider);
        _providers.Add(provider);
        return this;
    }

    /// <inheritdoc />
    public System.Xml.XmlElement? GetXmlFromMember(MethodInfo methodInfo)
    {
        // Stops at the first non-null result, so later providers are never queried for a method an
        // earlier one documents. An empty chain returns null.
        foreach (var provider in _providers)
        {
            var xml = provider.GetXmlFromMember(methodInfo);
            if (xml != null)
                return xml;
        }

        return null;
    }
}
