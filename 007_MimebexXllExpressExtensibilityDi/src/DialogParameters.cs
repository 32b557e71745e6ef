/*
 * Bag of dialog arguments with case-sensitive ordinal string keys and typed reads: GetValue throws
 * on a missing key or wrong type, while TryGetValue returns false instead.
 */
using System.Collections;

namespace Mimebex.XllExpress.Extensibility.Dialogs;

public class DialogParameters : IDialogParameters, IEnumerable<KeyValuePair<string, object>>
{
    private readonly Dictionary<string, object?> _parameters = new(StringComparer.Ordinal);

    public int Count => _parameters.Count;

    public IEnumerable<string> Keys => _parameters.Keys;

    public void Add(string key, object? value)
    {
        ArgumentNullException.ThrowIfNull(key);
        // Indexer assignment, so adding an existing key overwrites its value instead of throwing.
        _parameters[key] = value;
    }

    public T GetValue<T>(string key)
    {
        ArgumentNullException.ThrowIfNull(key);

        if (!_parameters.TryGetValue(key, out var value))
            throw new KeyNotFoundException($"Parameter '{key}' was not found.");

        if (value is null)
        {
            // A stored null reads as null for reference and Nullable types such as string or int?,
            // but throws for int.
            if (typeof(T).IsValueType && Nullable.GetUnderlyingType(typeof(T)) is null)
                throw new InvalidCastException($"Parameter '{key}' is null and cannot be cast to {typeof(T).Name}.");

            return (T)(object)null!;
        }

        // Type test only, with no conversion: a stored int 5 read as long throws.
        if (value is not T typed)
            throw new InvalidCastException($"Parameter '{key}' of type {value.GetType().Name} cannot be cast to {typeof(T).Name}.");

        return typed;
    }

    public bool TryGetValue<T>(string key, out T? value)
    {
        value = default;

        if (key is null || !_parameters.TryGetValue(key, out var rawValue))
            return false;

        if (rawValue is null)
        {
            // True for reference and Nullable T, so a stored null counts as found; for int it
            // returns false.
            if (default(T) is null)
            {
                value = default;
                return true;
            }

            return false;
        }

        if (rawValue is not T typed)
        {
            return false;
        }
        else
        {
            value = typed;
            return true;
        }
    }

    /// <summary>
    /// A null key gives false rather than throwing.
    /// </summary>
    public bool ContainsKey(string key) => key is not null && _parameters.ContainsKey(key);

    public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _parameters.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
