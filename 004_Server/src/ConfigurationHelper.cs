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
        /// A process-wide in-memory key/value store.
        /// </summary>
        public static Dictionary<string, string> AppSettings { get; } = new Dictionary<string, string>();

        public static void InsertConfigValue(string key, string value)
        {
            // Dictionary.Add throws ArgumentException when the key already exists, so a key can
            // only be inserted once.
            AppSettings.Add(key, value);
        }
    }
}
