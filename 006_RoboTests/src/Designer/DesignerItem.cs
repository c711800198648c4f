using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace RoboTests.Designer
{
    /// <summary>
    /// A shape of the test editor. In the toolbox, pressing it starts dragging a copy of its shape;
    /// on a DesignerCanvas, pressing it selects it.
    /// </summary>
    public class DesignerItem : ContentControl
    {
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (Parent is DesignerCanvas canvas)
            {
                canvas.Select(this);
            }
            else if (Content is System.Windows.Shapes.Path)
            {
                DragDrop.DoDragDrop(this, new DataObject(DesignerCanvas.ITEM_FORMAT, XamlWriter.Save(Content)), DragDropEffects.Copy);
            }
            e.Handled = true;
        }
    }
}
