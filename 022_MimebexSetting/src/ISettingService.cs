/*
 * Contract for a keyed settings store that can be read with a caller-supplied fallback value.
 */
namespace Mimebex.Setting
{
    public interface ISettingService
    {
        T? Get<T>(string key, T? defaultValue = default);
        void Set<T>(string key, T value);
        bool Contains(string key);
        void Remove(string key);
    }
}
