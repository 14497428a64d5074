/*
 * Loads the settings once, on the first GetSettings call, and keeps them in a static field, so
 * every caller shares one object. UpdateSetting serializes that same object, so changes made to it
 * through GetSettings are what gets saved. EnsureSettingsExists only forces that first load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SelectIdInExcel.AppSettingsModels;

namespace SelectIdInExcel
{
    /// <summary>
    /// Keeps the one SettingsInfo, read from SelectIdInExcel.ini (JSON) in the user's application
    /// data folder; UpdateSetting writes it back.
    /// </summary>
    class AppSettings
    {
        /// <summary>
        /// Null until the first GetSettings call. After that the file is never read again, so edits
        /// to the file made while the process runs are not seen.
        /// </summary>
        private static SettingsInfo settings;

        private static string SettingsFile()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelvezoQTO");
            // CreateDirectory does nothing when the folder already exists, so calling SettingsFile
            // repeatedly only rebuilds the path. It must run before WriteAllText, which fails on a
            // missing folder.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "SelectIdInExcel.ini");
        }

        public static SettingsInfo GetSettings()
        {
            if (settings == null)
            {
                var file = SettingsFile();
                // A missing file yields defaults in memory only; nothing is written until
                // UpdateSetting runs.
                settings = File.Exists(file) ? JsonConvert.DeserializeObject<SettingsInfo>(File.ReadAllText(file)) : DefaultSettings();
            }
            return settings;
        }

        public static AppSettings EnsureSettingsExists()
        {
            // Only forces the load. The returned instance carries no state of its own, since all
            // data lives in the static field.
            GetSettings();
            return new AppSettings();
        }

        public void UpdateSetting()
        {
            File.WriteAllText(SettingsFile(), JsonConvert.SerializeObject(GetSettings(), Formatting.Indented));
            LogCrap.LogFront.Log.Information("settings saved to " + SettingsFile());
        }

        private static SettingsInfo DefaultSettings()
        {
            // The template path is only built here; whether the template exists is not checked.
            var templates = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"BelvezoQTO\Templates");
            return new SettingsInfo
            {
                TypeParameters = new List<KeyValuePair<string, string>>(),
                InstanceParameters = new List<KeyValuePair<string, string>>(),
                Type2Parameters = new List<string>(),
                Instance2Parameters = new List<string>(),
                ExportToExcelProfiles = new List<ExportProfile>
                {
                    new ExportProfile { ID = Guid.NewGuid(), Name = "Default", TemplatePath = Path.Combine(templates, "Default.xltx"), Parameters = new List<Parameter>() }
                }
            };
        }
    }
}
