/*
 * Keeps per-control ribbon metadata in separate concurrent dictionaries keyed by control id: tips,
 * labels, texts, descriptions, visibility, enabled state, item counts and item labels. Image
 * factories are kept apart, keyed by image name. Setters check for null keys and values first and
 * then overwrite the stored value. Getters return the stored value, or a fallback (null, 0, an
 * empty list or a default) when nothing was set. Item labels are held as immutable lists, padded
 * with empty strings when an index past the end is written. Clear and Contains visit the
 * control-id dictionaries one by one, not as a single atomic step.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace Mimebex.XllExpress.Extensibility.Services;

/// <summary>
/// Thread safe implementation for ribbon item metadata.
/// </summary>
public class RibbonItemMetadataProvider : IRibbonItemMetadataProvider
{
    /// <summary>
    /// Keys compare ordinally ignoring case, so "Button1" and "button1" address the same entry in
    /// every dictionary here.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _screentips = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, string> _supertips = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, string> _labels = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, string> _texts = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, string> _descriptions = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, bool> _visible = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, bool> _enabled = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<string, int> _itemCounts = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Lists are immutable, so a list handed out by GetItemLabels never changes; each write stores
    /// a new list in place of the old one.
    /// </summary>
    private readonly ConcurrentDictionary<string, ImmutableList<string>> _itemLabels = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Images are stored as factories that run on each GetImage call, so each call can return a
    /// freshly built object.
    /// </summary>
    private readonly ConcurrentDictionary<string, Func<object?>> _images = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Gets or sets the enabled state returned for controls without an explicit value.
    /// </summary>
    public bool DefaultEnabled { get; set; } = true;

    /// <inheritdoc/>
    public void SetScreentip(string controlId, string value)
    {
        ArgumentNullException.ThrowIfNull(controlId);
        ArgumentNullException.ThrowIfNull(value);

        _screentips[controlId] = value;
    }

    /// <inheritdoc/>
    public string? GetScreentip(string controlId)
    {
        return _screentips.TryGetValue(controlId, out var value)
            ? value
            : null;
    }

    /// <inheritdoc/>
    public void SetSupertip(string controlId, string value)
    {
        ArgumentNullException.ThrowIfNull(controlId);
        ArgumentNullException.ThrowIfNull(value);

        _supertips[controlId] = value;
    }

    /// <inheritdoc/>
    public string? GetSupertip(string controlId)
    {
        return _supertips.TryGetValue(controlId, out var value)
            ? value
            : null;
    }

    /// <inheritdoc/>
    public void SetLabel(string controlId, string value)
    {
        ArgumentNullException.ThrowIfNull(controlId);
        ArgumentNullException.ThrowIfNull(value);

        _labels[controlId] = value;
    }

    /// <inheritdoc/>
    public string? GetLabel(string controlId)
    {
        return _labels.TryGetValue(controlId, out var value)
            ? value
            : null;
    }

    /// <inheritdoc/>
    public void SetText(string controlId, string value)
    {
        ArgumentNullException.ThrowIfNull(controlId);
        ArgumentNullException.ThrowIfNull(value);

        _texts[controlId] = value;
    }

    /// <inheritdoc/>
    public string? GetText(string controlId)
    {
        return _texts.TryGetValue(controlId, out var value)
            ? value
            : null;
    }

    /// <inheritdoc/>
    public void SetDescription(string controlId, string value)
    {
        ArgumentNullException.ThrowIfNull(controlId);
        ArgumentNullException.ThrowIfNull(value);

        _descriptions[controlId] = value;
    }

    /// <inheritdoc/>
    public string? GetDescription(string controlId)
    {
        return _descriptions.TryGetValue(controlId, out var value)
            ? value
            : null;
    }

    /// <inheritdoc/>
    public void SetVisible(string controlId, bool value)
    {
        ArgumentNullException.ThrowIfNull(controlId);

        _visible[controlId] = value;
    }

    /// <inheritdoc/>
    public bool GetVisible(string controlId, bool defaultValue = true)
    {
        // Unset visibility falls back to the caller's defaultValue, which is true when omitted.
        return _visible.TryGetValue(controlId, out var value)
            ? value
            : defaultValue;
    }

    /// <inheritdoc/>
    public void SetEnabled(string controlId, bool value)
    {
        ArgumentNullException.ThrowIfNull(controlId);

        _enabled[controlId] = value;
    }

    /// <inheritdoc/>
    public bool GetEnabled(string controlId, bool defaultValue = true)
    {
        return _enabled.TryGetValue(controlId, out var value)
            ? value
            : DefaultEnabled;
    }

    /// <inheritdoc/>
    public void SetItemCount(string controlId, int count)
    {
        ArgumentNullException.ThrowIfNull(controlId);

        _itemCounts[controlId] = count;
    }

    /// <inheritdoc/>
    public int GetItemCount(string controlId)
    {
        // Only SetItemCount and SetItemLabels write this count. SetItemLabel leaves it unchanged,
        // so the count can differ from the length of the stored label list.
        return _itemCounts.TryGetValue(controlId, out var value)
            ? value
            : 0;
    }

    /// <inheritdoc/>
    public void SetItemLabel(string controlId, int index, string label)
    {
        ArgumentNullException.ThrowIfNull(controlId);
        ArgumentNullException.ThrowIfNull(label);

        // AddOrUpdate may run the update delegate more than once when writers race on one control.
        // The helpers only build new immutable lists and have no side effects, so a repeated call
        // just rebuilds the list, and the last successful write wins.
        _itemLabels.AddOrUpdate(
            controlId,
            _ => CreateListWithValueAt(index, label),
            (_, existing) => SetValueAt(existing, index, label));
    }

    /// <inheritdoc/>
    public string? GetItemLabel(string controlId, int index)
    {
        // Out-of-range or negative indexes and unknown controls return null rather than throwing.
        return _itemLabels.TryGetValue(controlId, out var labels) && index >= 0 && index < labels.Count
            ? labels[index]
            : null;
    }

    /// <inheritdoc/>
    public void SetItemLabels(string controlId, IReadOnlyList<string> labels)
    {
        ArgumentNullException.ThrowIfNull(controlId);
        ArgumentNullException.ThrowIfNull(labels);

        // The input is copied into a new immutable list, so later changes to the caller's list do
        // not show here. The count is set to match: three labels set a count of 3.
        _itemLabels[controlId] = [.. labels];
        _itemCounts[controlId] = labels.Count;
    }

    /// <inheritdoc/>
    public IReadOnlyList<string> GetItemLabels(string controlId)
    {
        return _itemLabels.TryGetValue(controlId, out var labels)
            ? labels
            : [];
    }

    /// <inheritdoc/>
    public void SetImage(string imageName, Func<object?> imageFactory)
    {
        ArgumentNullException.ThrowIfNull(imageName);
        ArgumentNullException.ThrowIfNull(imageFactory);

        _images[imageName] = imageFactory;
    }

    /// <inheritdoc/>
    public void SetImage(string imageName, Func<System.Drawing.Bitmap> imageFactory)
    {
        ArgumentNullException.ThrowIfNull(imageName);
        ArgumentNullException.ThrowIfNull(imageFactory);

        // Wraps the Bitmap factory as an object factory so both overloads share one dictionary;
        // the latest call for a name replaces any earlier factory.
        _images[imageName] = () => imageFactory();
    }

    /// <inheritdoc/>
    public object? GetImage(string imageName)
    {
        // An exception from the factory propagates to the caller, and nothing is cached.
        return _images.TryGetValue(imageName, out var factory)
            ? factory()
            : null;
    }

    /// <inheritdoc/>
    public void Clear(string controlId)
    {
        ArgumentNullException.ThrowIfNull(controlId);

        // TryRemove ignores missing keys, so clearing an unknown id does nothing. Each removal is
        // a separate step, so a concurrent reader may see some values already gone and others
        // still present.
        _screentips.TryRemove(controlId, out _);
        _supertips.TryRemove(controlId, out _);
        _labels.TryRemove(controlId, out _);
        _texts.TryRemove(controlId, out _);
        _descriptions.TryRemove(controlId, out _);
        _visible.TryRemove(controlId, out _);
        _enabled.TryRemove(controlId, out _);
        _itemCounts.TryRemove(controlId, out _);
        _itemLabels.TryRemove(controlId, out _);
    }

    /// <inheritdoc/>
    public bool Contains(string controlId)
    {
        return _screentips.ContainsKey(controlId)
            || _supertips.ContainsKey(controlId)
            || _labels.ContainsKey(controlId)
            || _texts.ContainsKey(controlId)
            || _descriptions.ContainsKey(controlId)
            || _visible.ContainsKey(controlId)
            || _enabled.ContainsKey(controlId)
            || _itemCounts.ContainsKey(controlId)
            || _itemLabels.ContainsKey(controlId);
    }

    /// <summary>
    /// Builds a list of index + 1 entries with the value last and empty strings before it: index 2
    /// and "X" give ["", "", "X"].
    /// </summary>
    private static ImmutableList<string> CreateListWithValueAt(int index, string value)
    {
        var builder = ImmutableList.CreateBuilder<string>();

        for (int i = 0; i <= index; i++)
        {
            builder.Add(i == index ? value : string.Empty);
        }

        return builder.ToImmutable();
    }

    private static ImmutableList<string> SetValueAt(ImmutableList<string> list, int index, string value)
    {
        // Within range the entry is replaced; otherwise the list grows with empty strings, so
        // ["A"] with index 3 and "D" becomes ["A", "", "", "D"].
        if (index < list.Count)
        {
            return list.SetItem(index, value);
        }

        var builder = list.ToBuilder();

        while (builder.Count <= index)
        {
            builder.Add(string.Empty);
        }

        builder[index] = value;
        return builder.ToImmutable();
    }
}
