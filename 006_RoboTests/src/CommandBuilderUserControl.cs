using System.Windows;
using System.Windows.Controls;
using Server;
using static Server.GlobalVariables;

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
