using System;
using System.Windows.Forms;

namespace SW_Version_Programmer
{
    /// <summary>
    /// Entry point kept in a static class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
       [STAThread]
       static int Main(string[] args)
        {
            //
            // Enable own handling of all unhandled exceptions 
            //
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
            
            // Both calls must run before the first window is created, or Windows Forms ignores or
            // rejects them.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //
            //  We need to launch the application in a dialog so that the exit code can be returned
            //
            FormMain theForm = new FormMain(args);
            Application.Run(theForm);
            // Read only after Run returns, when the form has closed; whatever FormMain left in
            // m_result becomes the process exit code.
            return theForm.m_result;
        }


        
        /// <summary>
        ///  This callback function shows any unhandled exceptions, which occure in the application 
        /// </summary>      
        public static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {
                MessageBox.Show("The application will be closed due to the following exception: \r\n" +  e.Exception.Message, "Not handled Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // In finally so the application still closes if showing the message box itself
                // throws.
                Application.Exit();
            }
        }
    }
}
