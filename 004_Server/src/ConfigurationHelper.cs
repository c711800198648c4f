using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using log4net.Appender;
using Server.Events;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Server
{
    /// <summary>
    /// Wrapper for app.config
    /// </summary>
    public static class ConfigurationHelper
    {
        /// <summary>
        /// A process-wide in-memory key/value store. A missing key reads as null, as in app.config.
        /// </summary>
        public static AppSettingsDictionary AppSettings { get; } = new AppSettingsDictionary();

        public class AppSettingsDictionary : Dictionary<string, string>
        {
            public new string this[string key] { get { return TryGetValue(key, out string value) ? value : null; } set { base[key] = value; } }
        }

        /// <summary>
        /// Loads the keys GlobalVariables reads before it can read them: the library's
        /// application settings (with their shipped defaults), then the host's appSettings.
        /// </summary>
        static ConfigurationHelper()
        {
            foreach (System.Configuration.SettingsProperty setting in Properties.Settings.Default.Properties)
                if (setting.Attributes[typeof(System.Configuration.ApplicationScopedSettingAttribute)] != null)
                    AppSettings[setting.Name] = (string)Properties.Settings.Default[setting.Name];
            foreach (string key in System.Configuration.ConfigurationManager.AppSettings.AllKeys)
                AppSettings[key] = System.Configuration.ConfigurationManager.AppSettings[key];
        }

        public static void InsertConfigValue(string key, string value)
        {
            // Dictionary.Add throws ArgumentException when the key already exists, so a key can
            // only be inserted once.
            AppSettings.Add(key, value);
        }
    }
}
