/*
 * Builds the test results view, binds it to the shared TestResultViewViewModel and passes that
 * view model the results DataGrid; when the EnableCaptureDevice setting is on, it also wires the
 * camera element to a video input.
 */
using System.Windows.Controls;

namespace RoboTests
{
    /// <summary>
    /// Interaction logic for TestResultViewUserControl.xaml
    /// </summary>
    public partial class TestResultViewUserControl : UserControl
    {
        public TestResultViewUserControl()
        {
            InitializeComponent();
            DataContext = TestResultViewViewModel.Instance;
            TestResultViewViewModel.Instance.Results_datagrid = ResultsDataGrid;
            if (Properties.Settings.Default.EnableCaptureDevice == true)
            {
                WPFMediaKit.DirectShow.Controls.MultimediaUtil multimedia = new WPFMediaKit.DirectShow.Controls.MultimediaUtil();
                // Only the first listed device is used; with none, the camera element gets no
                // capture device.
                if (WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputDevices.Length > 0)
                    cameraCaptureElement.VideoCaptureDevice = WPFMediaKit.DirectShow.Controls.MultimediaUtil.VideoInputDevices[0];
            }
        }
    }
}
