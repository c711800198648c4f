/*
 * Builds the test editor view from its XAML and binds it to the shared TestEditorViewModel
 * instance.
 */
using MahApps.Metro.Controls;

using System.Windows.Controls;

namespace RoboTests
{
    /// <summary>
    /// Interaction logic for TestEditor.xaml
    /// </summary>
    public partial class TestEditor : UserControl
    {

        public TestEditor()
        {
            InitializeComponent();
            DataContext = TestEditorViewModel.Instance;
        }
    }
}
