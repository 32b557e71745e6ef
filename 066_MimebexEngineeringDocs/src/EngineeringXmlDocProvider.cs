using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Mimebex.Engineering.Docs;

/// <summary>
/// Resolves triple-slash XML documentation for engineering code from the XML documentation
/// files embedded into an assembly. It loads every
/// <c>Mimebex.Engineering.EmbeddedDocs.*.xml</c> resource, merges their <c>member</c> entries
/// into one index, and exposes per-member text.
/// </summary>
public sealed class EngineeringXmlDocProvider
{
    /// <summary>
    /// Only resources whose names start with this prefix, compared ordinally, are loaded. Other
    /// embedded resources in the assembly are ignored.
    /// </summary>
    private const string ResourcePrefix = "Mimebex.Engineering.EmbeddedDocs.";

    /// <summary>
    /// Matches both the single-tick type arity and the double-tick method arity. For example,
    /// "M:Ns.T.Get``1" becomes "M:Ns.T.Get".
    /// </summary>
    private static readonly Regex ArityMarker = new Regex(@"`+\d+", RegexOptions.Compiled);
    private static readonly Regex Whitespace = new Regex(@"\s+", RegexOptions.Compiled);
    /// <summary>
    /// One shared read-only instance, returned whenever the member is not found.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> EmptyParams =
        new Dictionary<string, string>(0);

    private readonly System.Reflection.Assembly _assembly;
    private readonly Lazy<Index> _index;

    /// <summary>Provider bound to the Mimebex.Engineering assembly.</summary>
    public EngineeringXmlDocProvider()
        : this(typeof(EngineeringXmlDocProvider).Assembly) { }

    /// <summary>Provider that reads the embedded documentation from the supplied assembly.</summary>
    public EngineeringXmlDocProvider(System.Reflection.Assembly assembly)
    {
        _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
        // The index is built once, on first use. Lazy's default mode is thread-safe, so concurrent
        // first calls share one build.
        _index = new Lazy<Index>(() => BuildIndex(_assembly));
    }

    /// <summary>
    /// The names of all embedded engineering XML documentation resources found in the assembly.
    /// </summary>
    public IReadOnlyCollection<string> EmbeddedDocumentNames => _index.Value.DocumentNames;

    /// <summary>
    /// Returns the <c>&lt;summary&gt;</c> text for a type, normalised to a single line
    /// (nested elements such as <c>&lt;see cref="…"/&gt;</c> are kept as their markup).
    /// Returns <c>null</c> when no documentation is available.
    /// </summary>
    public string? GetSummary(Type type) => GetSummaryByMemberId(XmlDocMemberId.ForType(type));

    /// <summary>Summary text for an explicit <c>&lt;member name&gt;</c> id (type, method or property).</summary>
    public string? GetSummaryByMemberId(string? memberId)
    {
        // Only the first summary element of the member is read.
        var element = GetMemberElement(memberId)?.Element("summary");
        return element is null ? null : NormaliseText(element);
    }

    /// <summary>
    /// The <c>&lt;param name="…"&gt;</c> descriptions for a member, keyed by parameter name
    /// and normalised to a single line per parameter.
    /// </summary>
    public IReadOnlyDictionary<string, string> GetParameters(string? memberId)
    {
        var member = GetMemberElement(memberId);
        if (member is null)
            return EmptyParams;

        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        // If a parameter name appears twice, the later description wins. Param elements with no
        // name are skipped.
        foreach (var param in member.Elements("param"))
        {
            var name = param.Attribute("name")?.Value;
            if (!string.IsNullOrEmpty(name))
                result[name] = NormaliseText(param);
        }
        return result;
    }

    /// <summary>
    /// The merged <c>member</c> element for an id, or <c>null</c>. Falls back through overload
    /// base-name matching (ignoring the parameter list) and generic-arity-insensitive matching.
    /// </summary>
    public XElement? GetMemberElement(string? memberId)
    {
        if (string.IsNullOrEmpty(memberId))
            return null;

        var index = _index.Value;

        // Lookup order goes from most to least specific: exact id, then the id without its
        // parameter list, then that base with arity markers removed.
        if (index.ById.TryGetValue(memberId, out var member))
            return member;

        var baseId = BaseOf(memberId);
        // For overloads, this returns whichever overload was indexed first, not the one whose
        // signature was asked for.
        if (index.ByBase.TryGetValue(baseId, out member))
            return member;

        var normBase = ArityMarker.Replace(baseId, string.Empty);
        return index.ByNormBase.TryGetValue(normBase, out member) ? member : null;
    }

    private static string BaseOf(string memberId)
    {
        var paren = memberId.IndexOf('(');
        // "M:Ns.T.Add(System.Int32)" gives "M:Ns.T.Add". An id with no parenthesis is returned
        // whole.
        return paren < 0 ? memberId : memberId[..paren];
    }

    private static string NormaliseText(XElement el)
    {
        // Child markup is kept as written, and text nodes come out XML-escaped. For example, "
        // Adds\n  two <see cref="T:X"/> " becomes "Adds two <see cref="T:X"/>".
        var raw = string.Concat(el.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
        return Whitespace.Replace(raw, " ").Trim();
    }

    private static Index BuildIndex(System.Reflection.Assembly assembly)
    {
        var byId = new Dictionary<string, XElement>(StringComparer.Ordinal);
        var byBase = new Dictionary<string, XElement>(StringComparer.Ordinal);
        var byNormBase = new Dictionary<string, XElement>(StringComparer.Ordinal);
        var documentNames = new List<string>();

        foreach (var resourceName in assembly.GetManifestResourceNames())
        {
            if (!resourceName.StartsWith(ResourcePrefix, StringComparison.Ordinal))
                continue;

            // The name is recorded before loading, so a resource whose stream is null or whose XML
            // is malformed still appears in the names.
            documentNames.Add(resourceName);

            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream is null) continue;

            XDocument doc;
            try { doc = XDocument.Load(stream); }
            catch { continue; } // Skip an unreadable/malformed document.

            var members = doc.Root?.Element("members");
            if (members is null) continue;

            foreach (var member in members.Elements("member"))
            {
                var id = member.Attribute("name")?.Value;
                if (string.IsNullOrEmpty(id)) continue;

                // TryAdd keeps the first entry. Across documents, resource enumeration order
                // decides which duplicate id wins, and the same applies to the base and normalised
                // keys.
                byId.TryAdd(id, member);
                var b = BaseOf(id);
                byBase.TryAdd(b, member);
                byNormBase.TryAdd(ArityMarker.Replace(b, string.Empty), member);
            }
        }

        return new Index(byId, byBase, byNormBase, documentNames);
    }

    private sealed record Index(
        IReadOnlyDictionary<string, XElement> ById,
        IReadOnlyDictionary<string, XElement> ByBase,
        IReadOnlyDictionary<string, XElement> ByNormBase,
        IReadOnlyCollection<string> DocumentNames);
}
