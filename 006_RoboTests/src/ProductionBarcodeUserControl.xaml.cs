/*
 * Code-behind that builds this control's XAML layout and binds the resulting element tree to the
 * object returned by ProductionBarcodeViemModel.Instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace RoboTests
{
    /// <summary>
    /// Interaction logic for ProductionBarcodeUserControl.xaml
    /// </summary>
    public partial class ProductionBarcodeUserControl : UserControl
    {
        public ProductionBarcodeUserControl()
        {
            InitializeComponent();
            // Child elements inherit this DataContext, so their XAML bindings read from Instance.
            DataContext = ProductionBarcodeViemModel.Instance;
        }
    }
}
