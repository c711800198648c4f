/*
 * Queries WMI for signed PnP drivers and turns the result into an exit code or a console message,
 * returning 1 when a driver with the exact description exists and 0 otherwise.
 */
using System;
using System.Linq;
using System.Management;
using SystemConsole = global::System.Console;

namespace CheckBLEDriverState
{
    class Program
    {
        static int Main(string[] args)
        {
            SelectQuery query = new SelectQuery("Win32_pnpsigneddriver");
            // Equality, not substring: a description that only contains this text does not match.
            query.Condition = "Description = 'CSR8510 A10'";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection col = searcher.Get();
            if (col.Count > 0)
                return 1;
            else
                return 0;
        }

        static void search() {
            SelectQuery query2 = new SelectQuery("Win32_PnPSignedDriver");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query2);
            ManagementObjectCollection col = searcher.Get();
            // Calling Get again runs a second query instead of reusing col.
            foreach (ManagementBaseObject o in searcher.Get())
            foreach (PropertyData p in o.Properties)
            {
                if (p.Value != null)
                {
                    if (p.Value.ToString().Contains("CSR8510"))
                    {
                    }
                }
            }
            // col comes from the unfiltered query, so this counts every signed driver listed.
            if (col.Count > 0)
                SystemConsole.WriteLine("Driver exists.");
            else
                SystemConsole.WriteLine("Driver could not be found.");
        }
    }
    
}
