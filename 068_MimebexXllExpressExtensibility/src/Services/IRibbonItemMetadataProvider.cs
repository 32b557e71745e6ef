using System.Collections.Generic;
using System.Linq;

namespace Mimebex.XllExpress.Extensibility.Services;

/// <summary>
/// Interface for providing text values (labels, descriptions, etc.) for ribbon controls.
/// </summary>
public interface IRibbonTextProvider
{
    /// <summary>
    /// Sets the screentip value for a control ID.
    /// </summary>
    void SetScreentip( string controlId, string value );

    /// <summary>
    /// Gets the screentip value for a control ID.
    /// </summary>
    string? GetScreentip( string controlId );

    /// <summary>
    /// Sets the supertip value for a control ID.
    /// </summary>
    void SetSupertip( string controlId, string value );

    /// <summary>
    /// Gets the supertip value for a control ID.
    /// </summary>
    string? GetSupertip( string controlId );

    /// <summary>
    /// Sets the label value for a control ID.
    /// </summary>
    void SetLabel( string controlId, string value );

    /// <summary>
    /// Gets the label value for a control ID.
    /// </summary>
    string? GetLabel( string controlId );

    /// <summary>
    /// Sets the text value for a control ID.
    /// </summary>
    void SetText( string controlId, string value );

    /// <summary>
    /// Gets the text value for a control ID.
    /// </summary>
    string? GetText( string controlId );

    /// <summary>
    /// Sets the description value for a control ID.
    /// </summary>
    void SetDescription( string controlId, string value );

    /// <summary>
    /// Gets the description value for a control ID.
    /// </summary>
    string? GetDescription( string controlId );

    /// <summary>
    /// Sets the item count for a dynamic menu or gallery control.
    /// </summary>
    void SetItemCount( string controlId, int count );

    /// <summary>
    /// Gets the item count for a dynamic menu or gallery control.
    /// Returns 0 if not set.
    /// </summary>
    int GetItemCount( string controlId );

    /// <summary>
    /// Sets the label for an item at the specified index in a dynamic menu or gallery.
    /// </summary>
    void SetItemLabel( string controlId, int index, string label );

    /// <summary>
    /// Gets the label for an item at the specified index in a dynamic menu or gallery.
    /// Returns null if not set.
    /// </summary>
    string? GetItemLabel( string controlId, int index );

    /// <summary>
    /// Sets multiple item labels in order (index 0, 1, 2, ...).
    /// Convenience method for bulk updates.
    /// </summary>
    void SetItemLabels( string controlId, IReadOnlyList<string> labels );

    /// <summary>
    /// Gets all item labels in order from index 0 to count-1.
    /// Returns empty list if count is 0.
    /// </summary>
    IReadOnlyList<string> GetItemLabels( string controlId );
}

/// <summary>
/// Interface for providing state (visible, enabled) values for ribbon controls.
/// </summary>
public interface IRibbonStateProvider
{
    /// <summary>
    /// Default value to return when no visible state has been explicitly set for a control.
    /// Defaults to true.
    /// </summary>
    bool DefaultEnabled { get; set; }

    /// <summary>
    /// Sets the visible state for a control ID.
    /// </summary>
    void SetVisible( string controlId, bool value );

    /// <summary>
    /// Gets the visible state for a control ID.
    /// Returns the specified default value (or DefaultEnabled if not specified) if not set.
    /// </summary>
    bool GetVisible( string controlId, bool defaultValue = true );

    /// <summary>
    /// Sets the enabled state for a control ID.
    /// </summary>
    void SetEnabled( string controlId, bool value );

    /// <summary>
    /// Gets the enabled state for a control ID.
    /// Returns the specified default value (or DefaultEnabled if not specified) if not set.
    /// </summary>
    bool GetEnabled( string controlId, bool defaultValue = true );
}

/// <summary>
/// Old interface - kept for backward compatibility.
/// Consider using IRibbonTextProvider and IRibbonStateProvider instead.
/// </summary>
public interface IRibbonItemMetadataProvider : IRibbonTextProvider, IRibbonStateProvider, IRibbonImageProvider
{
    /// <summary>
    /// Clears all metadata for the specified control ID.
    /// </summary>
    void Clear( string controlId );

    /// <summary>
    /// Determines whether metadata exists for the specified control ID.
    /// </summary>
    bool Contains( string controlId );
}
