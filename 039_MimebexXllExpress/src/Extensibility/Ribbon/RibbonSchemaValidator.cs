using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Mimebex.XllExpress.Extensibility.Ribbon;

/// <summary>
/// Validates ribbon XML documents against the customui14.xsd schema.
/// </summary>
public class RibbonSchemaValidator
{
    /// <summary>
    /// Loaded once per instance and reused by every Validate call.
    /// </summary>
    private readonly XmlSchemaSet _schemaSet;

    /// <summary>
    /// Creates a validator using the embedded customui14.xsd schema.
    /// </summary>
    public RibbonSchemaValidator()
    {
        _schemaSet = new XmlSchemaSet();
        LoadEmbeddedSchema();
    }

    /// <summary>
    /// Creates a validator using a custom schema file.
    /// </summary>
    public RibbonSchemaValidator(Stream schemaStream, string targetNamespace)
    {
        _schemaSet = new XmlSchemaSet();
        using var reader = System.Xml.XmlReader.Create(schemaStream);
        // A non-null targetNamespace must match the schema's own target namespace, or Add throws.
        // The reader leaves the stream open, so the stream stays the caller's to dispose.
        _schemaSet.Add(targetNamespace, reader);
    }

    private void LoadEmbeddedSchema()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Manifest names are the default namespace plus the folder path, so renaming the schema
        // file, its folders or the project namespace makes this constructor throw.
        var resourceName = "Mimebex.ExcelAddin.Common.Ribbon.Schemas.customui14.xsd";

        using var stream = assembly.GetManifestResourceStream(resourceName)
            ?? throw new InvalidOperationException($"Embedded schema resource '{resourceName}' not found. Ensure the schema file is included as an embedded resource.");

        using var reader = System.Xml.XmlReader.Create(stream);
        _schemaSet.Add("http://schemas.microsoft.com/office/2009/07/customui", reader);
    }

    /// <summary>
    /// Validates the given XML string against the schema.
    /// </summary>
    /// <param name="xml">XML content to validate.</param>
    /// <returns>Validation result with any errors found.</returns>
    public RibbonValidationResult Validate(string xml)
    {
        var result = new RibbonValidationResult();
        try
        {
            // Malformed XML becomes one error with its position instead of an exception. Only
            // XmlException is caught.
            var document = XDocument.Parse(xml);
            ValidateDocument(document, result);
        }
        catch (System.Xml.XmlException ex)
        {
            result.AddError($"XML parsing error: {ex.Message}", ex.LineNumber, ex.LinePosition);
        }
        return result;
    }

    /// <summary>
    /// Validates the given XDocument against the schema.
    /// </summary>
    public RibbonValidationResult Validate(XDocument document)
    {
        var result = new RibbonValidationResult();
        // There is no parse step here, so no parse errors are ever added.
        ValidateDocument(document, result);
        return result;
    }

    private void ValidateDocument(XDocument document, RibbonValidationResult result)
    {
        // With a handler supplied, Validate reports each problem through it instead of throwing,
        // so all errors and warnings are collected.
        document.Validate(_schemaSet, (sender, e) =>
        {
            if (e.Severity == XmlSeverityType.Error)
                result.AddError(e.Message, (e.Exception as System.Xml.IXmlLineInfo)?.LineNumber ?? 0, (e.Exception as System.Xml.IXmlLineInfo)?.LinePosition ?? 0);
            else if (e.Severity == XmlSeverityType.Warning)
                result.AddWarning(e.Message, (e.Exception as System.Xml.IXmlLineInfo)?.LineNumber ?? 0, (e.Exception as System.Xml.IXmlLineInfo)?.LinePosition ?? 0);
        });
    }
}
