using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Server
{
    /// <summary>
    /// The local folders of the tools. Paths are written with backslashes like the rest of the
    /// library; folder paths carry no trailing separator.
    /// </summary>
    public static class DirectoryHelper
    {
        /// <summary>
        /// Root of the local data: the ProgramDataPath setting when set, else the machine-wide
        /// application data folder.
        /// </summary>
        public static string ProgramDataPath
        {
            get
            {
                string path = ConfigurationHelper.AppSettings["ProgramDataPath"];
                return string.IsNullOrEmpty(path) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RenbeLio", "Robotools") : path;
            }
        }

        public static string TempPath { get { return ProgramDataPath + @"\Temp"; } }

        public static string IconsPath { get { return ProgramDataPath + @"\" + GlobalVariables.BUTTONS_ICON_FOLDER_NAME; } }

        public static string LocalDataBasePath { get { return ProgramDataPath + @"\Local DB"; } }

        public static void CreateDirectoryIfNotExists(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Instance API path of the newest SQL Server LocalDB installed on this machine, or null when
        /// none is.
        /// </summary>
        public static string GetSQLLocalDBPath()
        {
            using (RegistryKey versions = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server Local DB\Installed Versions"))
            {
                string newest = versions?.GetSubKeyNames().OrderBy(v => Version.TryParse(v, out Version version) ? version : new Version()).LastOrDefault();
                if (newest == null) return null;
                using (RegistryKey key = versions.OpenSubKey(newest))
                    return key?.GetValue("InstanceAPIPath") as string;
            }
        }
    }
}
