using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mimebex.XllExpress.Extensibility.Dialogs;

namespace Mimebex.XllExpress.Dialogs.Views
{
    /// <summary>
    /// View model of the standard message dialog. Reads "Title", "Message" and "Icon" from the
    /// dialog parameters; OK closes it.
    /// </summary>
    public partial class MessageDialogViewModel : ObservableObject, IDialogAware
    {
        [ObservableProperty]
        private string _title = string.Empty;

        [ObservableProperty]
        private string _message = string.Empty;

        [ObservableProperty]
        private MessageIcon _icon;

        public DialogCloseListener RequestClose { get; set; }

        public virtual bool CanCloseDialog() => true;

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
            // Parameters that are missing or of another type leave the defaults in place.
            if (parameters.TryGetValue<string>("Title", out var title) && title is not null)
                Title = title;
            if (parameters.TryGetValue<string>("Message", out var message) && message is not null)
                Message = message;
            if (parameters.TryGetValue<MessageIcon>("Icon", out var icon))
                Icon = icon;
        }

        public void OnDialogClosed()
        {
        }

        [RelayCommand]
        private void Ok() => RequestClose.Invoke(ButtonResult.OK);
    }

    /// <summary>
    /// View model of the standard confirmation dialog: a message dialog whose answer is OK or Cancel.
    /// </summary>
    public partial class ConfirmationDialogViewModel : MessageDialogViewModel
    {
        [RelayCommand]
        private void Cancel() => RequestClose.Invoke(ButtonResult.Cancel);
    }
}
