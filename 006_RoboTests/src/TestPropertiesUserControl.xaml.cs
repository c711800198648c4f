/*
 * Code-behind that builds this control's XAML layout and binds it to
 * TestPropertiesViewModel.Instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RoboTests
{
    /// <summary>
    /// Interaction logic for TestPropertiesUserControl.xaml
    /// </summary>
    public partial class TestPropertiesUserControl : UserControl
    {
        public TestPropertiesUserControl()
        {
            InitializeComponent();

            // Child elements inherit this DataContext unless they set their own.
            DataContext = TestPropertiesViewModel.Instance;
        }
    }
}
