namespace Mimebex.XllExpress.Module.About.Models;

/// <summary>
/// Product metadata shown on the About panel.
/// </summary>
public class ProductModel
{
    /// <summary>
    /// The empty defaults apply only to properties left unassigned; the view model assigns all
    /// five.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string WebsiteUrl { get; set; } = string.Empty;
    public string Copyright { get; set; } = string.Empty;
}
