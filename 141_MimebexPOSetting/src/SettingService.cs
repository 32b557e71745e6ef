/*
 * Keeps settings in Settings.xml beside the executing assembly, read through a Nini XML config
 * source held for the object's lifetime. The constructor loads that file, or writes a new one with
 * defaults when the file is missing or fails to load. Every getter and setter works on one
 * MainConfig section, which is created on demand.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Nini.Config;

namespace Mimebex.PO.Setting
{
    //Setting names should not have a trailing whitespace
    public class SettingService : ISettingService
    {
        private const string MainConfig = "MainConfig";
        private const string FileName = "Settings.xml";
        private const string ProductFeedbackKey = "ProductFeedback";
        private const bool ProductFeedbackDefault = true;
        private const string InstallDate = "InstallDate";

        private ConfigSourceBase ConfigSource { get; }

        public SettingService()
        {
            var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var filePath = Path.Combine(directory, FileName);
            var alreadyExist = false;

            if (File.Exists(filePath))
            {

                // Any exception while loading or updating the file, XML or otherwise, deletes the
                // file. alreadyExist then stays false, so the block below recreates it.
                try
                {
                    ConfigSource = new XmlConfigSource(filePath) { AutoSave = true };
                    // An empty install date is filled from the settings folder's creation time
                    // before saving.
                    if (GetInstallDate() == string.Empty)
                    {
                        var install = GetInstallationDate(filePath);
                        SetInstallDate(install);
                    }

                    ConfigSource.Save();
                    alreadyExist = true;
                }
                catch (XmlException)
                {
                    File.Delete(filePath);
                    // No setting to load 
                }
                catch (Exception)
                {
                    File.Delete(filePath);
                    // No setting to load 
                }
            }

            // Runs for a missing file or after a failed load. It writes an empty MainConfig
            // section to filePath before the defaults are set.
            if (!alreadyExist)
            {
                var newConfigSource = new XmlConfigSource();
                newConfigSource.AddConfig(MainConfig);
                newConfigSource.Save(filePath);
                ConfigSource = newConfigSource;
                ConfigSource.AutoSave = true;

                // Set the defaults
                SetProductFeedback(ProductFeedbackDefault);
                SetInstallDate(GetInstallationDate(filePath));

                ConfigSource.Save();
            }
        }

        private IConfig GetConfig(string name)
        {
            // True when no section has this name. The section is then added, so the First lookup
            // below finds it.
            var sectionExist = ConfigSource.Configs.Cast<IConfig>().All(c => c.Name != name);
            if (sectionExist)
            {
                ConfigSource.AddConfig(name);
            }

            return ConfigSource.Configs.Cast<IConfig>().First(c => c.Name == name);
        }

        private IConfig GetMainConfig()
        {
            return GetConfig(MainConfig);
        }

        public bool GetProductFeedback()
        {
            var config = GetMainConfig();
            // Returns true when the key is absent.
            return config.GetBoolean(ProductFeedbackKey, ProductFeedbackDefault);
        }

        public void SetProductFeedback(bool value)
        {
            var config = GetMainConfig();
            config.Set(ProductFeedbackKey, value);
        }

        public string GetInstallDate()
        {
            var config = GetMainConfig();
            // An empty string means no date is stored yet, which the constructor checks.
            return config.GetString(InstallDate, string.Empty);
        }

        private void SetInstallDate(DateTime date)
        {
            var config = GetMainConfig();
            // The date is stored as a culture-dependent short date string, so GetInstallDate
            // returns text.
            config.Set(InstallDate, date.ToShortDateString());
        }

        /// <summary>
        /// Uses the UTC creation time of the folder holding the settings file. Any exception yields
        /// DateTime.MinValue, which is then stored like a real date.
        /// </summary>
        private DateTime GetInstallationDate(string path)
        {
            try
            {
                var fi = new FileInfo(path);
                return fi.Directory.CreationTimeUtc;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
    }
}
