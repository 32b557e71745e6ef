using Mimebex.XllExpress.Extensibility.Dialogs;

namespace Mimebex.XllExpress.Dialogs
{
    /// <summary>
    /// Maps dialog names to their view and view model types; <see cref="DialogService"/> looks names up here.
    /// </summary>
    public interface IDialogRegistry
    {
        void RegisterDialog<TView, TViewModel>(string name)
            where TView : class
            where TViewModel : class, IDialogAware;

        void RegisterDialog(string name, Type viewType, Type viewModelType);

        bool TryGetDialog(string name, out Type? viewType, out Type? viewModelType);

        bool IsRegistered(string name);
    }

    /// <summary>
    /// Fluent registration of dialogs, handed to the callback of <see cref="DialogServiceExtensions.ConfigureDialogs"/>.
    /// </summary>
    public interface IDialogRegistryBuilder
    {
        IDialogRegistryBuilder RegisterDialog<TView, TViewModel>(string name)
            where TView : class
            where TViewModel : class, IDialogAware;
    }
}
