using System.Windows;

namespace RoboTests
{
    public partial class App : Application
    {
    }
}
