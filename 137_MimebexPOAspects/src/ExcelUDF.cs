using DocsByReflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Text.RegularExpressions;

namespace Mimebex.PO.Aspects
{
	/// <summary>
	/// Marks a method as Excel User Defined Function.
	/// Link:https://learn.microsoft.com/en-us/office/client-developer/excel/excel-add-in-xll-user-defined-functions-udfs-attributes
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class ExcelUDF : Attribute
	{
        /// <summary>
        /// Gets the name of the function as it appears in Excel.
        /// </summary>
        public string FunctionName { get; private set; }

		/// <summary>
		/// String enclosed in square brackets that includes a three-letter country code
		/// and then the unicode representation of the name of the function as you want it to appear in that locale.
		/// </summary>
		public string UnicodeName { get; set; }

		/// <summary>
		/// The function is to be mapped to this Insight category
		/// This can be set either by code or via attribute, defaulting to an empty string
		/// </summary>
		public string CategoryName { get; set; }

        /// <summary>
        /// Gets the description used in the Function Wizard.
        /// </summary>
        public string Description { get; private set; }

		/// <summary>
		/// Help topic for function in Function Wizard.
		/// </summary>
		public string HelpTopicId { get; set; }

		/// <summary>
		/// Used to specify that a function is hidden by default.
		/// NOTE: This function does not actually hide the function.
		/// It is only used to provide direction for add-ins that wish to
		/// present a hidden function in some manner that the developer presents in his add-in.
		/// </summary>
		public bool IsHidden { get; set; }
		
		/// <summary>
		/// Used to specify that a function is a macro sheet equivalent.
		/// </summary>
		public bool IsMacro { get; set; }
		
		/// <summary>
		/// Used to specify that a function is thread-safe.
		/// </summary>
		public bool IsThreadSafe { get; set; }
		
		/// <summary>
		/// Used to specify that a function is a volatile.
		/// A volatile function is automatically recalculated every time Excel recalculates a worksheet on which the function is used, whether or not the function’s inputs have changed.
		/// You should use volatile functions carefully, because a single volatile function can cause all dependents to be recalculated every time.
		/// </summary>
		public bool IsVolatile { get; set; }

        public List<ExcelUDFParameter> ExcelUdfParameters { get; private set; }

		public ExcelUDF()
		{
			this.IsThreadSafe = true;
		}


		public static ExcelUDF GetFromMethodInfo(MethodInfo methodInfo)
		{
			// Null when the method lacks the attribute; the dereference below then throws, so
			// callers must pass only attributed methods.
			ExcelUDF excelUdf = GetAttribute<ExcelUDF>(methodInfo);
			// Function name is always the method name
			excelUdf.FunctionName = methodInfo.Name;
			// If unicode name is not set, set it to the function name
			if (excelUdf.UnicodeName == null)
			{
				excelUdf.UnicodeName = methodInfo.Name;
			}
			// Category name
			if (excelUdf.CategoryName == null)
			{
				excelUdf.CategoryName = string.Empty;
			}
			// Parameters
			excelUdf.ExcelUdfParameters = new List<ExcelUDFParameter>();
			// Documentation from a DocCopy source takes precedence; the method's own XML docs are
			// read only when no DocCopy attribute is present.
			var docs = GetXmlFromDocCopyAttribute(methodInfo) ?? DocsService.GetXmlFromMember(methodInfo, true);
			var elements = docs.ChildNodes;
			// Assumes every child node is an element; a text or comment node here would fail the
			// cast.
			foreach (XmlElement element in elements)
			{
				string content = element.InnerText.Trim();
				// Collapses line breaks and indentation into single spaces, e.g. "Adds\n   two"
				// becomes "Adds two".
				content = Regex.Replace(content, @"\s+", " ");
				switch (element.Name.ToLower())
				{
					case "summary":
						// If several summary elements exist, the last one wins.
						excelUdf.Description = content;
						break;
					case "param":
						// Param descriptions come from GetFromXml and are trimmed but not
						// whitespace-collapsed like the summary.
						var parameter = ExcelUDFParameter.GetFromXml(element);
                        // set default unicode name to parameter's name
                        parameter.UnicodeName = parameter.ParameterName;
                        // set default not to accept array
                        parameter.AcceptAsArray = false;
                        // Parameter attribute
                        ParameterInfo parameterInfo = methodInfo.GetParameters().FirstOrDefault(pi => pi.Name == parameter.ParameterName);
						// A param tag naming no real parameter is still added, with only its XML
						// defaults.
						if (parameterInfo != null)
						{
							var storedAttribute = Attribute.GetCustomAttributes(parameterInfo, typeof(ExcelUDFParameter), true).OfType<ExcelUDFParameter>().FirstOrDefault();
							// An attribute without UnicodeName keeps the parameter name as its
							// Unicode name.
							if (storedAttribute != null && storedAttribute.UnicodeName != null)
							{
                                // Unicode name
                                parameter.UnicodeName = storedAttribute.UnicodeName;
							}
							if (storedAttribute != null)
							{
                                // Should be accepted as array?
                                parameter.AcceptAsArray = storedAttribute.AcceptAsArray;
							}
						}
						// Parameters are listed in documentation order, not signature order.
						excelUdf.ExcelUdfParameters.Add(parameter);
						break;
				}
			}
			return excelUdf;
		}

        private static T GetAttribute<T>(MethodInfo methodInfo) where T : Attribute
        {
            return Attribute.GetCustomAttributes(methodInfo, typeof(T), true).OfType<T>().FirstOrDefault();
        }
		private static XmlElement GetXmlFromDocCopyAttribute(MethodInfo methodInfo)
		{
			var attribute = GetAttribute<DocCopy>(methodInfo);
			if (attribute == null)
			{
				return null;
			}
			return attribute.GetDocumentation();
		}
	}
}
