using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;
public static class RibbonXmlSerializer
{

	/// <summary>
	/// Writes indented XML, then turns attribute double quotes into single quotes. The declaration
	/// keeps its double quotes.
	/// </summary>
	public static string SerializeWithSingleQuotes(XDocument document)
	{
		var settings = new XmlWriterSettings
		{
			Indent = true,
			IndentChars = "  ",
			Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false),
			OmitXmlDeclaration = false
		};

		using (var sw = new StringWriterWithEncoding(Encoding.UTF8))
		{
			// Disposing the XmlWriter flushes it, so sw.ToString() sees the whole document.
			using (var xw = XmlWriter.Create(sw, settings))
			{
				document.WriteTo(xw);
			}

			// Get XML as string and convert quotes
			string xml = sw.ToString();
			return ConvertToSingleQuotes(xml);
		}
	}

	public static string ConvertToSingleQuotes(string xml)
	{
		var result = new StringBuilder(xml.Length);
		bool inDeclaration = false;
		bool inAttributeValue = false;

		for (int i = 0; i < xml.Length; i++)
		{
			char c = xml[i];

			// Detect start of XML declaration
			if (i == 0 && c == '<' && i + 5 < xml.Length &&
				xml.Substring(i, 5) == "<?xml")
			{
				// A declaration is recognised only at index 0 and is copied unchanged.
				inDeclaration = true;
			}

			// Detect end of XML declaration
			if (inDeclaration && c == '>' && i > 0 && xml[i - 1] == '?')
			{
				inDeclaration = false;
				result.Append(c);
			}
			else if (inDeclaration)
			{
				result.Append(c);
			}
			else
			{
				// In regular XML - convert attribute quotes
				if (c == '=' && i + 1 < xml.Length && xml[i + 1] == '"' && !inAttributeValue)
				{
					// Start of attribute value
					result.Append('=');
					result.Append('\'');
					i++; // Skip the original double quote
					// Example: id="a'b" becomes id='a&apos;b'.
					inAttributeValue = true;
				}
				else if (c == '"' && inAttributeValue)
				{
					// End of attribute value
					result.Append('\'');
					inAttributeValue = false;
				}
				else if (c == '\'' && inAttributeValue)
				{
					// Escape single quote inside attribute value
					result.Append("&apos;");
				}
				else
				{
					result.Append(c);
				}
			}
		}

		return result.ToString();
	}
	private sealed class StringWriterWithEncoding : StringWriter
	{
		private readonly Encoding _encoding;

		public StringWriterWithEncoding(Encoding encoding) => _encoding = encoding;

		/// <summary>
		/// Reports UTF-8 so the written declaration names utf-8, not StringWriter's default UTF-16.
		/// </summary>
		public override Encoding Encoding => _encoding;
	}
}
