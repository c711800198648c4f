// Stand-in for WPFMediaKit (not served by NuGet): the members 006_RoboTests uses. This machine has
// no DirectShow capture devices, so the list is empty and the element shows nothing.
using System.Windows.Controls;

namespace WPFMediaKit.DirectShow.Controls
{
    public class DsDevice
    {
    }

    public class MultimediaUtil
    {
        public static DsDevice[] VideoInputDevices => new DsDevice[0];
    }

    public class VideoCaptureElement : Image
    {
        public DsDevice VideoCaptureDevice { get; set; }
    }
}
