using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;

/// <summary>
/// Represents a Ribbon combo box element that allows user selection from a dropdown list.
/// Contains no composition logic or icon resolution. Controls are identified by stable Id.
/// </summary>
/// <remarks>Callbacks use the conventional schema names (onChange calls OnChange) and the
/// CustomUIController defaults match — the namespace is a contract point, not a naming convention.</remarks>
public class RibbonComboBox : IRibbonItem
{
    /// <summary>Creates a new combo box with the specified unique identifier.</summary>
    public RibbonComboBox(string id)
    {
        // Only the id is mandatory. The four callback names already have defaults, so a bare combo
        // box still emits them.
        Id = id ?? throw new ArgumentNullException(nameof(id));
    }

    /// <summary>
    /// Unique identifier for this combo box. Should be unique within the Ribbon UI schema.
    /// Convention uses lowerCamelCase with no category prefix.
    /// Example: "runTestRequest" not "cboRunTestRequest".
    /// </summary>
    public string Id { get; }

    /// <summary>Size specifier for button width. Supports Excel-specific string values.</summary>
    public string? SizeString { get; set; }

    /// <summary>Custom image asset identifier for the combo box button.</summary>
    public string? Image { get; set; }

    /// <summary>Office built-in image identifier for the combo box button.</summary>
    public string? ImageMso { get; set; }

    /// <summary>True to show the button label; false to hide. Defaults to true.</summary>
    public bool? ShowLabel { get; set; }

    /// <summary>
    /// Callback method name to get the number of items in the combo box dropdown.
    /// Receives control, ref int returnedVal (required pattern: ref int returnedVal).
    /// Default: "GetItemCount".
    /// </summary>
    public string GetItemCount { get; set; } = "GetItemCount";

    /// <summary>
    /// Callback method name to get the label for a combo box item at a specific index.
    /// Receives control, int index, ref string returnedVal (required pattern: int index, ref string returnedVal).
    /// Default: "GetItemLabel".
    /// </summary>
    public string GetItemLabel { get; set; } = "GetItemLabel";

    /// <summary>
    /// Callback method name to get the current text in the combo box input area.
    /// Receives control, ref string returnedVal (required pattern: ref string returnedVal).
    /// Default: "GetText".
    /// </summary>
    public string GetText { get; set; } = "GetText";

    /// <summary>
    /// Callback method name invoked when the combo box selection changes.
    /// Receives control, text (string), selectedItemID (string), selectedItemIndex (int).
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
        var controlElement = new XElement(ns + "comboBox",
            new XAttribute("id", Id));

        // String values go through the string overload, so an empty value is skipped.
        AddOptionalAttribute(controlElement, "sizeString", SizeString);
        AddOptionalAttribute(controlElement, "image", Image);
        AddOptionalAttribute(controlElement, "imageMso", ImageMso);
        // ShowLabel binds to the bool? overload. Null omits the attribute; true and false are
        // written in lowercase.
        AddOptionalAttribute(controlElement, "showLabel", ShowLabel);
        // getItemCount, getItemLabel, getText and onChange are always emitted unless their
        // defaults are cleared to null or empty.
        AddOptionalAttribute(controlElement, "getItemCount", GetItemCount);
        AddOptionalAttribute(controlElement, "getItemLabel", GetItemLabel);
        AddOptionalAttribute(controlElement, "getText", GetText);
        AddOptionalAttribute(controlElement, "onChange", OnChange);
        // GetEnabled has no default, so it is omitted unless set.
        AddOptionalAttribute(controlElement, "getEnabled", GetEnabled);

        return controlElement;
    }

    /// <summary>
    /// Skips both null and empty, so "" clears a defaulted callback.
    /// </summary>
    private static void AddOptionalAttribute(XElement element, string name, string? value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            element.Add(new XAttribute(name, value));
        }
    }

    /// <summary>
    /// Lowercases bool.ToString output, for example True becomes "true".
    /// </summary>
    private static void AddOptionalAttribute(XElement element, string name, bool? value)
    {
        if (value.HasValue)
        {
            element.Add(new XAttribute(name, value.Value.ToString().ToLowerInvariant()));
        }
    }
}
