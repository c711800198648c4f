using MahApps.Metro.Controls;
using static Server.GlobalVariables;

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
            // Every TestEditor binds to the one shared TestEditorViewModel instance.
            DataContext = TestEditorViewModel.Instance;
        }
    }
}
