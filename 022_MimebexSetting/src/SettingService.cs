/*
 * Keeps application settings in an indented JSON file inside a given directory. Three fixed fields
 * (feedback flag, install date, installation id) sit alongside arbitrary keyed values. The
 * constructor loads the file, fills in a missing date and id, and writes the file back. After
 * that, every mutating call updates the in-memory model and saves the whole model again. Keyed
 * values live in the model's extension-data dictionary, so any JSON property that is not a fixed
 * field round-trips through Get, Set, Contains and Remove.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Globalization;

namespace Mimebex.Setting
{
    public class SettingService : ICoreSettingService
    {

        #region 常量与变量
        /// <summary>
        /// Single in-memory copy of all settings; public methods read or change it, and Save
        /// serializes it whole.
        /// </summary>
        private SettingsModel _settings;

        private readonly string _jsonPath;
        private const string JsonFileName = "Settings.json";
        private const bool ProductFeedbackDefault = true;

        #endregion

        #region 构造函数与Setting文件处理

        public SettingService(string settingsDirectory)
        {
            var targetDir = settingsDirectory;
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }

            _jsonPath = Path.Combine(targetDir, JsonFileName);
            _settings = new SettingsModel();

            // Without a file the fresh model stays, so a first run starts with ProductFeedback
            // true and an empty date and id until EnsureDefaults fills them.
            if (File.Exists(_jsonPath))
            {
                try
                {
                    var json = File.ReadAllText(_jsonPath);
                    // A file holding the JSON literal null deserializes to null and also falls
                    // back to a fresh model; malformed JSON lands in the catch below, discarding
                    // all stored values.
                    _settings = JsonSerializer.Deserialize<SettingsModel>(json) ?? new SettingsModel();
                }
                catch (JsonException)
                {
                    _settings = new SettingsModel();
                }
            }

            // Defaults are applied and saved on every construction, so a newly generated
            // installation id reaches disk at once and stays stable across later runs.
            EnsureDefaults(targetDir);
            Save();
        }

        private static string NormalizeInstallDate(string? storedDate)
        {
            if (string.IsNullOrEmpty(storedDate))
            {
                return string.Empty;
            }

            DateTime.TryParseExact(storedDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
            return storedDate;
        }

        private void EnsureDefaults(string directory)
        {
            // The date is derived only when none is stored, so it is computed once and afterwards
            // read back from the file.
            if (string.IsNullOrEmpty(_settings.InstallDate))
            {
                _settings.InstallDate = GetInstallationDate(directory);
            }
            else
            {
                _settings.InstallDate = NormalizeInstallDate(_settings.InstallDate);
            }

            // Whitespace-only ids count as missing here, while the date check above treats a
            // whitespace string as present.
            _settings.InstallationId = string.IsNullOrWhiteSpace(_settings.InstallationId)
                ? Guid.NewGuid().ToString()
                : _settings.InstallationId;
        }

        /// <summary>
        /// Overwrites the file with the entire model, extension data included, on each call.
        /// </summary>
        private void Save()
        {
            try
            {
                var directory = Path.GetDirectoryName(_jsonPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                var json = JsonSerializer.Serialize(_settings, JsonOptions);
                File.WriteAllText(_jsonPath, json);
            }
            catch (Exception ex)
            {
                // The failure is traced and swallowed, so callers see no exception and the
                // in-memory change stays in effect even though it was not written.
                Trace.TraceWarning("SettingService: failed to save settings to {0}: {1}", _jsonPath, ex.Message);
            }
        }


        #endregion

        #region ICoreSettingService
        public bool GetProductFeedback()
        {
            return _settings.ProductFeedback;
        }

        public void SetProductFeedback(bool value)
        {
            _settings.ProductFeedback = value;
            Save();
        }

        public string GetInstallDate()
        {
            return _settings.InstallDate;
        }

        public string GetInstallationId()
        {
            return _settings.InstallationId;
        }

        #endregion

        #region 辅助方法
        
        private static string GetInstallationDate(string directory)
        {

            try
            {
                if (!string.IsNullOrEmpty(directory) && Directory.Exists(directory))
                {
                    var di = new DirectoryInfo(directory);
                    // Uses the settings directory's UTC creation time truncated to the day,
                    // formatted with the invariant culture so the string does not depend on the
                    // machine's locale.
                    var dateOnly = di.CreationTimeUtc.Date;
                    return dateOnly.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("SettingService: failed to get install date from directory {0}: {1}", directory, ex.Message);
            }

            // Reached when the directory is missing or its information cannot be read; today's UTC
            // date is used instead.
            var fallback = DateTime.UtcNow.Date;
            return fallback.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Generic Get/Set

        /// <summary>
        /// Looks only among extension-data entries, so the three fixed fields cannot be read
        /// through this method.
        /// </summary>
        public T? Get<T>(string key, T? defaultValue = default)
        {
            if (string.IsNullOrEmpty(key))
            {
                return defaultValue;
            }

            if (_settings.ExtensionData == null || !_settings.ExtensionData.TryGetValue(key, out var element))
            {
                return defaultValue;
            }

            try
            {
                // A stored JSON null yields default(T) rather than defaultValue; a value whose
                // shape does not fit T throws JsonException and falls back to defaultValue.
                return JsonSerializer.Deserialize<T>(element, JsonOptions);
            }
            catch (JsonException)
            {
                return defaultValue;
            }
        }

        public void Set<T>(string key, T value)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            // The dictionary stays null after loading a file with no extra properties, so it is
            // created on the first Set.
            _settings.ExtensionData ??= new Dictionary<string, JsonElement>();

            // Serializing and then parsing into a JsonElement stores a snapshot, so later changes
            // to a mutable value do not reach the stored setting; for example, Set("k", 5) stores
            // the number element 5 and writes "k": 5 into the file.
            var json = JsonSerializer.Serialize(value, JsonOptions);
            _settings.ExtensionData[key] = JsonSerializer.Deserialize<JsonElement>(json);
            Save();
        }

        public bool Contains(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            // A null dictionary compares as false, so an empty store reports false without
            // throwing.
            return _settings.ExtensionData?.ContainsKey(key) == true;
        }

        public void Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            // Save runs only when a key was actually removed, so removing an unknown key causes no
            // write.
            if (_settings.ExtensionData?.Remove(key) == true)
            {
                Save();
            }
        }
        #endregion

        /// <summary>
        /// JsonExtensionData gathers every JSON property without a matching member on load and
        /// writes those entries back as top-level properties on save.
        /// </summary>
        private class SettingsModel
        {
            public bool ProductFeedback { get; set; } = true;
            public string InstallDate { get; set; } = string.Empty;
            public string InstallationId { get; set; } = string.Empty;

            [JsonExtensionData]
            public Dictionary<string, JsonElement>? ExtensionData { get; set; }
        }

        /// <summary>
        /// Output is indented; property names keep their member names because no naming policy is
        /// set.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
        };
    }
}
