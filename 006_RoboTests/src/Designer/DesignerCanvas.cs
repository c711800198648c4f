/*
 * Accepts a drop only when its data holds shape XAML under ITEM_FORMAT; that XAML is parsed into a
 * new DesignerItem placed at the drop point, and the view model hears of it once, as a new item.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace RoboTests.Designer
{
    /// <summary>
    /// The test editor's drawing area: a toolbox shape dropped on it becomes a new DesignerItem
    /// (TestEditorViewModel.New_item_droped), and selecting an item reports it
    /// (TestEditorViewModel.Selected_item_change).
    /// </summary>
    public class DesignerCanvas : Canvas
    {
        public const string ITEM_FORMAT = "RoboTests.DesignerItem";

        public DesignerCanvas()
        {
            AllowDrop = true;
            // A non-null background lets the canvas's empty area take drops.
            Background = System.Windows.Media.Brushes.Transparent;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (!(e.Data.GetData(ITEM_FORMAT) is string shape_xaml))
                return;
            var item = new DesignerItem { Content = XamlReader.Parse(shape_xaml) };
            Point position = e.GetPosition(this);
            SetLeft(item, position.X);
            SetTop(item, position.Y);
            Children.Add(item);
            // No selection report here: New_item_droped tells the view model instead.
            Select(item, false);
            TestEditorViewModel.Instance.New_item_droped(item);
            e.Handled = true;
        }

        public void Select(DesignerItem item, bool report = true)
        {
            if (report)
                TestEditorViewModel.Instance.Selected_item_change(item);
        }
    }
}
