/*
 * WPF user control with its layout defined in XAML.
 */
using System.Windows.Controls;

namespace RoboTests
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class DeviceIconUserControl : UserControl
    {
        public DeviceIconUserControl()
        {
            // Builds the visual tree declared in the XAML.
            InitializeComponent();
        }
    }
}
