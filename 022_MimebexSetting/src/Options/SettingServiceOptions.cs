/*
 * Groups defaults for a settings service: file names, the initial product-feedback value and a
 * date format; Default builds a new instance on every access.
 */
namespace Mimebex.Setting.Options
{
    public class SettingServiceOptions
    {
        public static SettingServiceOptions Default => new();

        public string JsonFileName { get; set; } = "Settings.json";

        public string LegacyXmlFileName { get; set; } = "Settings.xml";

        public bool ProductFeedbackDefault { get; set; } = true;

        public string DateFormat { get; set; } = "yyyy-MM-dd";
    }
}
