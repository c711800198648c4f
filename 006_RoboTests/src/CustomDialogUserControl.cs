/*
 * Code-behind for the custom dialog view: it binds to the shared CustomDialogViewModel instance
 * and passes its key-press and load events on to that view model unchanged, so the dialog's logic
 * lives there.
 */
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

        private void UserControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) => CustomDialogViewModel.Instance.UserControl_PreviewKeyDown(sender, e);

        private void MainDialogGrid_Loaded(object sender, RoutedEventArgs e) => CustomDialogViewModel.Instance.MainDialogGrid_Loaded(sender, e);

        private void InputTextBox_Loaded(object sender, RoutedEventArgs e) => CustomDialogViewModel.Instance.InputTextBox_Loaded(sender, e);
    }
}
