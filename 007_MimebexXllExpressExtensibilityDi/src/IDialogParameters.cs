/*
 * Named values passed into a dialog and back out, with typed lookup by key.
 */
namespace Mimebex.XllExpress.Extensibility.Dialogs;

public interface IDialogParameters
{
    void Add(string key, object value);
    T GetValue<T>(string key);
    bool TryGetValue<T>(string key, out T value);
    bool ContainsKey(string key);

    int Count { get; }
    IEnumerable<string> Keys { get; }
}
