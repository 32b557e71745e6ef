/*
 * Maps each dialog name to a pair of view type and view-model type, held in a thread-safe
 * dictionary with case-sensitive keys. Registration checks its arguments and requires the view
 * model to implement IDialogAware. Lookups treat a null name as not registered.
 */
using System.Collections.Concurrent;
using Mimebex.XllExpress.Extensibility.Dialogs;

namespace Mimebex.XllExpress.Dialogs
{
    public class DialogRegistry : IDialogRegistry
    {
        /// <summary>
        /// The ordinal comparer makes "Confirm" and "confirm" two separate entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, (Type ViewType, Type ViewModelType)> _dialogs = new(StringComparer.Ordinal);

        public void RegisterDialog<TView, TViewModel>(string name)
            where TView : class
            where TViewModel : class, IDialogAware
        {
            RegisterDialog(name, typeof(TView), typeof(TViewModel));
        }

        public void RegisterDialog(string name, Type viewType, Type viewModelType)
        {
            ArgumentNullException.ThrowIfNull(name);
            ArgumentNullException.ThrowIfNull(viewType);
            ArgumentNullException.ThrowIfNull(viewModelType);

            if (!typeof(IDialogAware).IsAssignableFrom(viewModelType))
            {
                throw new ArgumentException(
                    $"ViewModel type '{viewModelType.Name}' must implement {nameof(IDialogAware)}.",
                    nameof(viewModelType));
            }

            // Assigning through the indexer replaces an existing entry, so registering a name
            // twice keeps the later pair and does not throw.
            _dialogs[name] = (viewType, viewModelType);
        }

        public bool TryGetDialog(string name, out Type? viewType, out Type? viewModelType)
        {
            // ConcurrentDictionary throws on a null key, so the null check must run first. A null
            // name therefore returns false with both out values null.
            if (name != null && _dialogs.TryGetValue(name, out var dialog))
            {
                viewType = dialog.ViewType;
                viewModelType = dialog.ViewModelType;
                return true;
            }

            viewType = null;
            viewModelType = null;
            return false;
        }

        public bool IsRegistered(string name)
        {
            return name != null && _dialogs.ContainsKey(name);
        }
    }
}
