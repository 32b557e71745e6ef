/*
 * Backs the product feedback settings panel with one opt-in flag, which is read from the core
 * setting service when the panel is built. Setting the property saves the new value through the
 * setting service and sends a restart message through the messenger. The normal change
 * notification is raised after that.
 */
using CommunityToolkit.Mvvm.Messaging;
using System.ComponentModel;
using Mimebex.Setting;
using Mimebex.XllExpress.Extensibility.Settings;
using Mimebex.XllExpress.Extensibility.Settings.Messages;

namespace Mimebex.XllExpress.Module.ProductFeedback.ViewModels
{
    public class ProductFeedbackSectionViewModel : SettingsPanelBase
    {
        private readonly ICoreSettingService _settingService;
        private readonly IMessenger _messenger;

        private bool _isProductFeedbackEnabled;
        public bool IsProductFeedbackEnabled
        {
            get { return _isProductFeedbackEnabled; }
            set { SetProperty(ref _isProductFeedbackEnabled, value); }
        }

        public ProductFeedbackSectionViewModel(ICoreSettingService settingService, IMessenger messenger)
        {
            Name = "Product Feedback";
            _settingService = settingService;
            _messenger = messenger;
            // The value goes into the field, not the property. This way, loading the stored value
            // neither saves it again nor asks for a restart.
            _isProductFeedbackEnabled = settingService.GetProductFeedback();
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IsProductFeedbackEnabled))
            {
                _settingService.SetProductFeedback(IsProductFeedbackEnabled);
                _messenger.Send(new RestartExcelMessage());
            }
            // The base notification is raised only after the value is saved and the restart
            // message is sent.
            base.OnPropertyChanged(args);
        }
    }
}
