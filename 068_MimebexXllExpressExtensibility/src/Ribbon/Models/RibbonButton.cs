using System.Xml.Linq;

namespace Mimebex.XllExpress.Extensibility.Ribbon.Models;

/// <summary>
/// Represents a Ribbon button element that can be added to a group or other container.
/// Contains no composition logic or icon resolution. Controls are identified by stable Id.
/// </summary>
/// <remarks>Callbacks use the conventional schema names (onAction calls OnAction) and the
/// CustomUIController defaults match — the namespace is a contract point, not a naming convention.</remarks>
public class RibbonButton : IRibbonItem
{
    /// <summary>Creates a new button with the specified unique identifier.</summary>
    public RibbonButton(string id, string? label = null)
    {
        // Only the id is mandatory. The label may stay null, in which case no label attribute is
        // written.
        Id = id ?? throw new ArgumentNullException(nameof(id));
        Label = label;
    }

    /// <summary>
    /// Unique identifier for this button. Should be unique within the Ribbon UI schema.
    /// Convention uses lowerCamelCase with no category prefix.
    /// Example: "runTestRequest" not "cmdRunTestRequest" or "btnRunTestRequest".
    /// </summary>
    public string Id { get; }

    /// <summary>Display text shown on the button. Inherits from toggle/dropdown if not specified.</summary>
    public string? Label { get; set; }

    /// <summary>
    /// Office built-in image identifier (e.g., "FileSave", "PrintPreviewExcel").
    /// Preferred over custom image assets to reduce maintenance and align with Excel visual design system.
    /// </summary>
    public string? ImageMso { get; set; }

    /// <summary>Custom image asset identifier. Alternative to ImageMso; use only if ImageMso unavailable.</summary>
    public string? Image { get; set; }

    /// <summary>
    /// Opaque data passed to callbacks. Use for identifying which button was clicked.
    ///
    /// Examples:
    ///   - "FileOpen" — identifies file open action
    ///   - "ExportData" — identifies export action
    ///   - "RunTaskpaneForm" — identifies taskpane toggle
    ///
    /// Callbacks can use this to determine command context and trigger appropriate behavior.
    /// </summary>
    public string? Tag { get; set; }

    /// <summary>Callback method name invoked on click. Default: "OnAction". Runs on UI thread.</summary>
    public string OnAction { get; set; } = "OnAction";

    /// <summary>Keyboard shortcut key (e.g., "F", "P", "Z"). Alt-key mapped immediately after launch.</summary>
    public string? Keytip { get; set; }

    /// <summary>
    /// Size hint: "large" (36x36 recommended icon) or "normal" (1x icon).
    /// Defaults to normal; use large for primary actions to ensure Ribbon visibility.
    /// </summary>
    public string? Size { get; set; }

    /// <summary>True to show button label; false to hide. Defaults to true.</summary>
    public bool? ShowLabel { get; set; }

    /// <summary>Text shown on screen tip hover. Overrides label if specified.</summary>
    public string? Screentip { get; set; }

    /// <summary>Text shown on super tip hover. Overrides label and screentip if specified.</summary>
    public string? Supertip { get; set; }

    /// <summary>
    /// Method name to call for dynamic screentip content.
    /// Receives control, ref string returnedVal (required pattern: ref string returnedVal).
    /// </summary>
    public string? GetScreentip { get; set; }

    /// <summary>
    /// Method name to call for dynamic supertip content.
    /// Receives control, ref string returnedVal (required pattern: ref string returnedVal).
    /// </summary>
    public string? GetSupertip { get; set; }

    /// <summary>Callback method name to determine visibility dynamically. Returns bool.</summary>
    public string? GetVisible { get; set; }

    /// <summary>Callback method name to determine enabled state dynamically. Returns bool.</summary>
    public string? GetEnabled { get; set; }

    /// <summary>Callback method name to determine label dynamically. Returns string.</summary>
    public string? GetLabel { get; set; }

    /// <summary>Explicitly sets visibility state. False hides the button entirely.</summary>
    public bool? Visible { get; set; }

    /// <summary>Explicitly sets enabled state. False disables (grays) the button.</summary>
    public bool? Enabled { get; set; }

    /// <inheritdoc/>
    public XElement ToXml(XNamespace ns)
    {
        var buttonElement = new XElement(ns + "button",
            new XAttribute("id", Id));

        // AddOptionalAttribute skips both null and empty strings. Setting a property to ""
        // therefore removes the attribute rather than writing an empty one.
        AddOptionalAttribute(buttonElement, "label", Label);
        AddOptionalAttribute(buttonElement, "imageMso", ImageMso);
        AddOptionalAttribute(buttonElement, "image", Image);
        // OnAction defaults to "OnAction", so every button carries an onAction attribute unless it
        // is set to null or empty.
        AddOptionalAttribute(buttonElement, "onAction", OnAction);
        AddOptionalAttribute(buttonElement, "tag", Tag);
        AddOptionalAttribute(buttonElement, "keytip", Keytip);
        AddOptionalAttribute(buttonElement, "size", Size);
        AddOptionalAttribute(buttonElement, "screentip", Screentip);
        AddOptionalAttribute(buttonElement, "supertip", Supertip);
        AddOptionalAttribute(buttonElement, "getScreentip", GetScreentip);
        AddOptionalAttribute(buttonElement, "getSupertip", GetSupertip);
        AddOptionalAttribute(buttonElement, "getVisible", GetVisible);
        AddOptionalAttribute(buttonElement, "getEnabled", GetEnabled);
        AddOptionalAttribute(buttonElement, "getLabel", GetLabel);

        // Nullable bools: null omits the attribute. bool.ToString gives "True" or "False", which
        // is lowered to "true" or "false" for the XML.
        if (ShowLabel.HasValue)
        {
            buttonElement.Add(new XAttribute("showLabel", ShowLabel.Value.ToString().ToLowerInvariant()));
        }

        // Same three-state handling as showLabel: null omits visible.
        if (Visible.HasValue)
        {
            buttonElement.Add(new XAttribute("visible", Visible.Value.ToString().ToLowerInvariant()));
        }

        // Same three-state handling: null omits enabled.
        if (Enabled.HasValue)
        {
            buttonElement.Add(new XAttribute("enabled", Enabled.Value.ToString().ToLowerInvariant()));
        }

        return buttonElement;
    }

    /// <summary>
    /// Shared rule for string attributes: a value is written only when it is non-empty.
    /// </summary>
    private static void AddOptionalAttribute(XElement element, string name, string? value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            element.Add(new XAttribute(name, value));
        }
    }
}
