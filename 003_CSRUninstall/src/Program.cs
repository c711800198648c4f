/*
 * Removes installed copies of the CSR8510 A10 driver package by running pnputil commands in an
 * in-process PowerShell runspace. Main makes three passes in order: by the signed driver's device
 * name, then by each matching .inf found in the driver store, then by the device ID of a PnP
 * entity whose caption contains CSR8510. Each pass is a separate script, and its text output is
 * collected but not inspected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;

namespace CSRUninstall
{
    class Program
    {
        static void Main(string[] args)
        {
            // Per pnputil, /uninstall also detaches the driver from devices using it, and /force
            // deletes it even while it is in use.
            RunScript(@"pnputil /delete-driver ((Get-WmiObject Win32_pnpsigneddriver| where {$_.devicename -like '*CSR8510 A10*'}).InfName) /uninstall /force");
            List<string> pathes = FindPathes();
            foreach (string path in pathes)
            {
                // Single quotes are doubled so that a path containing an apostrophe stays one
                // PowerShell single-quoted literal. Get-WindowsDriver maps the store path to the
                // package's published name.
                RunScript(@"pnputil /delete-driver ((Get-WindowsDriver -Online | where {$_.OriginalFileName -eq '" + path.Replace("'", "''") + "'}).Driver) /force");
            }
            string csrDeviceID = GetCSRDeviceID();
            // The result is null when no matching device is present, so this pass is skipped.
            if (csrDeviceID != null) 
                RunScript(@"pnputil /delete-driver ((Get-WmiObject Win32_pnpsigneddriver| where {$_.DeviceID -like '*" + csrDeviceID.Replace("'", "''") + "*'}).InfName) /uninstall /force");
        }

        private static string GetCSRDeviceID()
        {
            string csrDeviceID = null;
            ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * From Win32_PnPEntity");
            ManagementObjectCollection moc = mos.Get();

            // The first entity with a non-null DeviceID wins. An entity whose property read throws
            // is skipped.
            foreach (ManagementObject mo in moc)
            {
                try
                {
                    string caption = (string)mo.GetPropertyValue("Caption");
                    if (caption != null && caption.Contains("CSR8510"))
                    {
                        string csrId = (string)mo.GetPropertyValue("DeviceID");
                        if (csrId != null)
                            return csrId;
                    }
                }
                catch (Exception e)
                {
                }
            }
            return csrDeviceID;
        }


        static List<string> FindPathes()
        {
            string name = "csr8510_a10.inf";

            List<string> pathFiles = new List<string>();
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "DriverStore", "FileRepository");
            // The folder name is only a prefix match, so the loop keeps folders that really hold
            // the .inf. The list is empty if none do.
            string[] pathOfDirectory = System.IO.Directory.GetDirectories(path, "csr8510_a10*");
            foreach (string directory in pathOfDirectory)
            {
                if (File.Exists(Path.Combine(directory, name)))
                {
                    pathFiles.Add(Path.Combine(directory, name));
                }
            }
            return pathFiles;
        }


        static string RunScript(string scriptText)
        {
            Runspace runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();
            Pipeline pipeline = runspace.CreatePipeline();
            pipeline.Commands.AddScript(scriptText);
            // Out-String renders the pipeline's objects as text, and the results are fully
            // collected before the runspace is closed.
            pipeline.Commands.Add("Out-String");
            Collection<PSObject> results = pipeline.Invoke();
            runspace.Close();

            StringBuilder stringBuilder = new StringBuilder();
            foreach (PSObject obj in results)
            {
                stringBuilder.AppendLine(obj.ToString());
            }
            return stringBuilder.ToString();
        }

    }
}
