using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;

/// <summary>
/// Represents a Ribbon text entry box that allows users to enter and modify free text strings.
/// Contains no composition logic or icon resolution. Controls are identified by stable Id.
/// </summary>
/// <remarks>Callbacks use the conventional schema names (onChange calls OnChange) and the
/// CustomUIController defaults match — the namespace is a contract point, not a naming convention.</remarks>
public class RibbonEditBox : IRibbonItem
{
    /// <summary>Creates a new edit box with the specified unique identifier.</summary>
    public RibbonEditBox(string id)
    {
        // Only the id is mandatory. getText and onChange default to fixed callback names and are
        // emitted unless cleared.
        Id = id ?? throw new ArgumentNullException(nameof(id));
    }

    /// <summary>
    /// Unique identifier for this edit box. Should be unique within the Ribbon UI schema.
    /// Convention uses lowerCamelCase with no category prefix.
    /// Example: "runTestRequest" not "edttxtRunTestRequest".
    /// </summary>
    public string Id { get; }

    /// <summary>Size specifier for button width. Supports Excel-specific string values.</summary>
    public string? SizeString { get; set; }

    /// <summary>True to show the button label; false to hide. Defaults to true.</summary>
    public bool? ShowLabel { get; set; }

    /// <summary>
    /// Callback method name to get the current text in the edit box input area.
    /// Receives control, ref string returnedVal (required pattern: ref string returnedVal).
    /// Default: "GetText".
    /// </summary>
    public string GetText { get; set; } = "GetText";

    /// <summary>
    /// Callback method name invoked when the edit box content changes.
    /// Receives control, text (string Ribbon binding) containing the updated text.
    /// Default: "OnChange".
    /// </summary>
    public string OnChange { get; set; } = "OnChange";

    /// <summary>
    /// Callback method name to determine enabled state dynamically.
    /// Receives control, ref bool returnedVal (required pattern: ref bool returnedVal).
    /// </summary>
    public string? GetEnabled { get; set; }

    /// <inheritdoc/>
    public XElement ToXml(XNamespace ns)
    {
        var editBoxElement = new XElement(ns + "editBox",
            new XAttribute("id", Id));

        // An empty SizeString is skipped rather than written as an empty attribute.
        AddOptionalAttribute(editBoxElement, "sizeString", SizeString);
        // The bool? overload applies: null omits showLabel; a value is written in lowercase.
        AddOptionalAttribute(editBoxElement, "showLabel", ShowLabel);
        // The defaulted callbacks always appear unless they are set to null or empty.
        AddOptionalAttribute(editBoxElement, "getText", GetText);
        AddOptionalAttribute(editBoxElement, "onChange", OnChange);
        AddOptionalAttribute(editBoxElement, "getEnabled", GetEnabled);

        return editBoxElement;
    }

    /// <summary>
    /// Skips null and empty strings alike.
    /// </summary>
    private static void AddOptionalAttribute(XElement element, string name, string? value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            element.Add(new XAttribute(name, value));
        }
    }

    /// <summary>
    /// Lowercases bool.ToString output, for example False becomes "false".
    /// </summary>
    private static void AddOptionalAttribute(XElement element, string name, bool? value)
    {
        if (value.HasValue)
        {
            element.Add(new XAttribute(name, value.Value.ToString().ToLowerInvariant()));
        }
    }
}
