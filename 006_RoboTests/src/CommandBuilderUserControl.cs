/*
 * Code-behind for the command-builder view; it binds the view to the shared
 * CommandBuilderViewModel instance.
 */
using System.Windows;
using System.Windows.Controls;
using Server;

namespace RoboTests
{
    public partial class CommandBuilderUserControl : UserControl
    {
        public CommandBuilderUserControl()
        {
            InitializeComponent();
            DataContext = CommandBuilderViewModel.Instance;
        }       
    }
}
