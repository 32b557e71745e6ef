/*
 * Settings panel that copies the five product fields of the host's IAboutConfiguration into a
 * ProductModel once, at construction.
 */
using Mimebex.XllExpress.Extensibility.Settings;
using Mimebex.XllExpress.Module.About.Contracts;

namespace Mimebex.XllExpress.Module.About.ViewModels;

/// <summary>
/// Settings panel contribution for the Host — "About" entry.
/// </summary>
public class AboutSectionViewModel : SettingsPanelBase
{
    public Models.ProductModel ProductModel { get; }

    public AboutSectionViewModel(IAboutConfiguration configuration)
        : base()
    {
        Name = "About";
        // Values are read only here, so later changes to the configuration do not reach the panel.
        ProductModel = new Models.ProductModel
        {
            Name = configuration.ProductName,
            Description = configuration.Description,
            Version = configuration.Version,
            WebsiteUrl = configuration.WebsiteUrl,
            Copyright = configuration.Copyright
        };
    }
}
