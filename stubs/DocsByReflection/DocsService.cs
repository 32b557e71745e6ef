// Stand-in for the DocsByReflection package (DocsByReflection.DocsService), which no registry here
// serves; written from the project's calls. GetXmlFromMember finds the compiler's XML documentation
// file beside the member's assembly (same path, .xml) and returns the <member> element whose name
// is the member's documentation id, e.g. "M:Ns.Type.Method(System.Object,System.Object[])".
// With throwError the lookup throws when the file or the member is missing; without it, null.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using System.Xml;

namespace DocsByReflection
{
    public static class DocsService
    {
        private static readonly ConcurrentDictionary<Assembly, XmlDocument?> Documents = new();

        public static XmlElement? GetXmlFromMember(MethodInfo methodInfo, bool throwError = true)
        {
            var id = MemberId(methodInfo);
            var document = Documents.GetOrAdd(methodInfo.Module.Assembly, LoadDocument);
            if (document == null)
            {
                return throwError
                    ? throw new FileNotFoundException($"No XML documentation file for {methodInfo.Module.Assembly.GetName().Name}")
                    : null;
            }

            foreach (XmlElement member in document.GetElementsByTagName("member"))
            {
                if (member.GetAttribute("name") == id)
                {
                    return member;
                }
            }

            return throwError ? throw new InvalidOperationException($"No documentation found for {id}") : null;
        }

        private static XmlDocument? LoadDocument(Assembly assembly)
        {
            if (string.IsNullOrEmpty(assembly.Location))
            {
                return null;
            }

            var path = Path.ChangeExtension(assembly.Location, ".xml");
            if (!File.Exists(path))
            {
                return null;
            }

            var document = new XmlDocument();
            document.Load(path);
            return document;
        }

        private static string MemberId(MethodInfo method)
        {
            var sb = new StringBuilder("M:").Append(TypeName(method.DeclaringType!, false)).Append('.').Append(method.Name);
            if (method.IsGenericMethod)
            {
                sb.Append("``").Append(method.GetGenericArguments().Length);
            }

            var parameters = method.GetParameters();
            if (parameters.Length > 0)
            {
                sb.Append('(').Append(string.Join(",", parameters.Select(p => TypeName(p.ParameterType, true)))).Append(')');
            }

            return sb.ToString();
        }

        // A declaring type keeps its `n arity; a parameter type lists its arguments in braces.
        private static string TypeName(Type type, bool asParameter)
        {
            if (type.IsByRef) return TypeName(type.GetElementType()!, asParameter) + "@";
            if (type.IsArray) return TypeName(type.GetElementType()!, asParameter) + "[]";
            if (type.IsGenericParameter) return (type.DeclaringMethod != null ? "``" : "`") + type.GenericParameterPosition;

            var definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
            var name = (definition.FullName ?? definition.Name).Replace('+', '.');
            if (!asParameter || !type.IsGenericType)
            {
                return name;
            }

            var tick = name.IndexOf('`');
            return (tick > 0 ? name[..tick] : name) + "{" + string.Join(",", type.GetGenericArguments().Select(a => TypeName(a, true))) + "}";
        }
    }
}
