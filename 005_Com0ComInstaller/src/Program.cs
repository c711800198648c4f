/*
 * Tries to open serial port COM101 and reports the outcome as the process exit code: 0 if opening
 * succeeds, 1 if any exception occurs.
 */
using System;
using System.IO.Ports;

namespace Com0ComInstaller
{
    class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                SerialPort sp = new SerialPort("COM101");
                if (!sp.IsOpen)
                {
                    sp.Close();
                    sp.Open();
                }
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}
