/*
 * Code-behind that builds this control's XAML layout and binds it to
 * TestBuilderViewModel.Instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RoboTests
{
    /// <summary>
    /// Interaction logic for TestBuilderUserControl.xaml
    /// </summary>
    public partial class TestBuilderUserControl : UserControl
    {
        public TestBuilderUserControl()
        {
            InitializeComponent();
            // Child elements inherit this DataContext unless they set their own.
            DataContext = TestBuilderViewModel.Instance;
        }
    }
}
