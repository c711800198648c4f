/*
 * Binds the window to the shared MainWindowViewModel and lets that view model handle Loaded.
 */
using MahApps.Metro.Controls;

namespace RoboTests
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindow()
        {
            DataContext = MainWindowViewModel.Instance;
            InitializeComponent();
            Loaded += MainWindowViewModel.Instance.MainWindow_loaded;
        }
    }
}
