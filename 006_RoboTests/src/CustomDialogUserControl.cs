using System.Windows;
using System.Windows.Controls;

namespace RoboTests
{
    /// <summary>
    /// Interaction logic for CustomDialogUserControl.xaml
    /// </summary>
    public partial class CustomDialogUserControl : UserControl
    {
        public CustomDialogUserControl()
        {
            InitializeComponent();
            DataContext = CustomDialogViewModel.Instance;
        }
    }
}
