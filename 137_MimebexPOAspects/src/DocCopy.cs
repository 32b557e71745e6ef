using DocsByReflection;
using System;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Mimebex.PO.Aspects
{
    /// <summary>
    /// Attribute that marks a method's documentation being copied from another method
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class DocCopy : Attribute
    {
        private Type SourceClass { get; set; }
        private string Method { get; set; }

        public DocCopy(Type sourceClass, string method)
        {
            this.SourceClass = sourceClass;
            this.Method = method;
        }

        /// <summary>
        /// Returns a XmlElement copied from another method's source.
        /// The definition of the source is set on the attribute constructor
        /// </summary>
        /// <returns></returns>
        public XmlElement GetDocumentation()
        {
            if (this.SourceClass == null)
            {
                throw new Exception("SourceClass is not defined");
            }

            // Type.GetMethod by name alone throws AmbiguousMatchException when the source method
            // is overloaded, and only public methods are found.
            var sourceMethod = this.SourceClass.GetMethod(this.Method);
            if (sourceMethod == null)
            {
                throw new Exception($"Method {Method} is not found in {this.SourceClass.Name}");
            }

            // The second argument is passed as true to match the lookup used for the attributed
            // method itself.
            return DocsService.GetXmlFromMember(sourceMethod, true);
        }
    }
}
