using System;
using System.Reflection;
using Microsoft.Win32;

namespace Server
{
    /// <summary>
    /// Version of an installed tool. The setup of each tool writes the "Version" value under
    /// HKEY_CURRENT_USER\Software\RenbeLio\&lt;client type&gt;\&lt;user or project type&gt;.
    /// </summary>
    public static class RegistryHelper
    {
        /// <summary>
        /// The version the setup recorded; when there is none (a tool run from its build folder),
        /// the version of the running program.
        /// </summary>
        public static Version GetAppVersion(Enum type, GlobalVariables.ClientType client_type)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\RenbeLio\" + client_type + @"\" + type))
            {
                if (Version.TryParse(key?.GetValue("Version") as string, out Version version))
                    return version;
            }
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
        }
    }
}
