using System.Deployment.Application;
using System.Reflection;

namespace Global_Files
{
    public static class GeneralFunctions
    {
        /// <summary>The running program's version as text.</summary>
        public static string Get_application_version()
        {
            if (ApplicationDeployment.IsNetworkDeployed)
                return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }

        /// <summary>
        /// Checks the network deployment for an update and installs it; a program that is not
        /// network-deployed has nothing to check.
        /// </summary>
        public static void InstallUpdateSyncWithInfo(bool show_no_update_message)
        {
            if (!ApplicationDeployment.IsNetworkDeployed)
                return;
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
