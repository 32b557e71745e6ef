using System;
using System.Xml;

namespace Mimebex.PO.Aspects
{
    /// <summary>
    /// Describes a parameter of an Excel User Defined Function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class ExcelUDFParameter : Attribute
    {
        public string ParameterName { get; private set; }

        /// <summary>
        /// String of Unicode characters enclosed in square brackets and prefixed with a country-code.
        /// </summary>
        public string UnicodeName { get; set; }

        /// <summary>
        /// Description of param shown in the Function Wizard.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A flag indicating if the parameter should be forced to be an array even if just one value is referenced.
        /// This forces the parameter to be passed as an array type
        /// rather than an object type when the user references only one cell in the UDF.
        /// Otherwise, only arrays that refer to more than one cell will be passed as an array.
        /// A range reference is passed as a 2D array with dimensions of rows and columns.
        /// </summary>
        public bool AcceptAsArray { get; set; }

        public static ExcelUDFParameter GetFromXml(XmlElement xmlElement)
        {
            // Returns an empty string when the name attribute is absent.
            string name = xmlElement.GetAttribute("name");
            string desc = xmlElement.InnerText.Trim();
            // UnicodeName defaults to the documented name; callers may override it from the
            // parameter attribute.
            return new ExcelUDFParameter()
            {
                ParameterName = name, Description = desc, UnicodeName = name
            };
        }
    }
}
