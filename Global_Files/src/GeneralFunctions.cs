using System;
using System.Deployment.Application;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Global_Files
{
    public static class GeneralFunctions
    {
        /// <summary>The running program's version as text.</summary>
        public static string Get_application_version()
        {
            if (IsNetworkDeployed())
                return DeployedVersion();
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }

        /// <summary>
        /// Checks the network deployment for an update and installs it; a program that is not
        /// network-deployed has nothing to check.
        /// </summary>
        public static void InstallUpdateSyncWithInfo(bool show_no_update_message)
        {
            if (!IsNetworkDeployed())
                return;
            UpdateDeployment(show_no_update_message);
        }

        // Mono's System.Deployment holds no ApplicationDeployment: a method naming it fails to load
        // there, and nothing runs network-deployed. So the methods that name it stand apart.
        static bool IsNetworkDeployed()
        {
            try { return NetworkDeployed(); }
            catch (TypeLoadException) { return false; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool NetworkDeployed() => ApplicationDeployment.IsNetworkDeployed;

        static string DeployedVersion() => ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();

        static void UpdateDeployment(bool show_no_update_message)
        {
            ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
            if (deployment.CheckForUpdate())
            {
                deployment.Update();
                System.Windows.Forms.Application.Restart();
            }
            else if (show_no_update_message)
                System.Windows.Forms.MessageBox.Show("No update is available.");
        }
    }
}
