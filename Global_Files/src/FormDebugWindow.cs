/*
 * Builds a window titled Debug that one read-only, multi-line text box with a vertical scroll bar
 * fills entirely; the box is a public field whose text callers set.
 */
using System.Windows.Forms;

namespace Global_Files
{
    /// <summary>A plain window of debug text.</summary>
    public class FormDebugWindow : Form
    {
        public readonly TextBox text_box_debug = new TextBox();

        public FormDebugWindow()
        {
            Text = "Debug";
            text_box_debug.Multiline = true;
            text_box_debug.ReadOnly = true;
            text_box_debug.ScrollBars = ScrollBars.Vertical;
            text_box_debug.Dock = DockStyle.Fill;
            Controls.Add(text_box_debug);
        }
    }
}
