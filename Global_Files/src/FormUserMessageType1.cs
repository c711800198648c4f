using System.Drawing;
using System.Windows.Forms;

namespace Global_Files
{
    /// <summary>
    /// A small modal message box whose OK button is drawn with the caller's images
    /// (the normal one, and the one shown while the mouse is over it).
    /// </summary>
    public class FormUserMessageType1 : Form
    {
        public enum Message_type
        {
            MESSAGE_TYPE_ERROR,
        }

        private readonly Label label_message = new Label();
        private readonly Button button_ok = new Button();

        public FormUserMessageType1(Bitmap mouse_over_image, Bitmap button_image)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(420, 160);
            BackColor = Color.White;

            label_message.SetBounds(12, 12, 396, 96);
            label_message.TextAlign = ContentAlignment.MiddleCenter;

            button_ok.Text = "OK";
            button_ok.SetBounds(160, 116, 100, 32);
            button_ok.FlatStyle = FlatStyle.Flat;
            button_ok.BackgroundImage = button_image;
            button_ok.BackgroundImageLayout = ImageLayout.Stretch;
            button_ok.DialogResult = DialogResult.OK;
            button_ok.MouseEnter += (s, e) => button_ok.BackgroundImage = mouse_over_image;
            button_ok.MouseLeave += (s, e) => button_ok.BackgroundImage = button_image;

            Controls.Add(label_message);
            Controls.Add(button_ok);
            AcceptButton = button_ok;
        }

        /// <summary>Shows the message and waits until the user closes the box.</summary>
        public void Show_message_box(string message, Message_type type, string title = "")
        {
            Text = string.IsNullOrEmpty(title) ? type.ToString().Replace("MESSAGE_TYPE_", "") : title;
            label_message.Text = message;
            label_message.ForeColor = Color.DarkRed;
            ShowDialog();
        }
    }
}
