/*
 * WPF user control whose layout lives in XAML markup.
 */
using System.Windows.Controls;

namespace RoboTests
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class DeviceUserControl : UserControl
    {
        public DeviceUserControl()
        {
            // Loads the markup; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
