using System;
using System.Threading;
using System.Windows.Forms;

namespace EvnoVex
{
    /// <summary>
    /// Main's return value becomes the process exit code.
    /// </summary>
    static class Program
    {

        // Main entry point for Windows Forms application.
        [STAThread]
        static int Main(string[] args)
        {
            // Trap thread exceptions
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            // Initialize application
            Application.EnableVisualStyles();
            // Must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);

            // Create and run main form.
            var mainForm = new FormMain(args);
            // Run blocks until the main form closes, so m_result is read only after the form has
            // set it.
            Application.Run(mainForm);

            // Return main form result code.
            return mainForm.m_result;
        }

        // Handles exceptions at thread level
        public static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {

            // Application.Exit runs in finally so the tool closes even if showing the message box
            // throws.
            try
            {
                // Display exception
                MessageBox.Show(
                    "The application will be closed due to the following exception: \r\n" +
                    e.Exception.Message, "Not handled Exception",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            finally
            {
                // Exit application
                Application.Exit();
            }
        }
    }
}
