namespace EvnoVex
{
	partial class Communucation_settings
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.LabelComPortName = new System.Windows.Forms.Label();
			this.combo_box_com_port_name = new System.Windows.Forms.ComboBox();
			this.LabelComPortBaudRate = new System.Windows.Forms.Label();
			this.combo_box_com_port_baud_rate = new System.Windows.Forms.ComboBox();
			this.button_ok = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LabelComPortName
			// 
			this.LabelComPortName.Location = new System.Drawing.Point(12, 15);
			this.LabelComPortName.Name = "LabelComPortName";
			this.LabelComPortName.Size = new System.Drawing.Size(80, 21);
			this.LabelComPortName.Text = "COM Port:";
			// 
			// combo_box_com_port_name
			// 
			this.combo_box_com_port_name.Location = new System.Drawing.Point(98, 12);
			this.combo_box_com_port_name.Name = "combo_box_com_port_name";
			this.combo_box_com_port_name.Size = new System.Drawing.Size(150, 21);
			// 
			// LabelComPortBaudRate
			// 
			this.LabelComPortBaudRate.Location = new System.Drawing.Point(12, 45);
			this.LabelComPortBaudRate.Name = "LabelComPortBaudRate";
			this.LabelComPortBaudRate.Size = new System.Drawing.Size(80, 21);
			this.LabelComPortBaudRate.Text = "Baud Rate:";
			// 
			// combo_box_com_port_baud_rate
			// 
			this.combo_box_com_port_baud_rate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200", "230400" });
			this.combo_box_com_port_baud_rate.Location = new System.Drawing.Point(98, 42);
			this.combo_box_com_port_baud_rate.Name = "combo_box_com_port_baud_rate";
			this.combo_box_com_port_baud_rate.Size = new System.Drawing.Size(150, 21);
			// 
			// button_ok
			// 
			this.button_ok.Location = new System.Drawing.Point(92, 78);
			this.button_ok.Name = "button_ok";
			this.button_ok.Size = new System.Drawing.Size(75, 25);
			this.button_ok.Text = "OK";
			this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.Location = new System.Drawing.Point(173, 78);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(75, 25);
			this.button_cancel.Text = "Cancel";
			// 
			// Communucation_settings
			// 
			this.AcceptButton = this.button_ok;
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(262, 115);
			this.Controls.Add(this.LabelComPortName);
			this.Controls.Add(this.combo_box_com_port_name);
			this.Controls.Add(this.LabelComPortBaudRate);
			this.Controls.Add(this.combo_box_com_port_baud_rate);
			this.Controls.Add(this.button_ok);
			this.Controls.Add(this.button_cancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Communucation_settings";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Communication settings";
			this.Load += new System.EventHandler(this.Communucation_settings_Load);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Label LabelComPortName;
		private System.Windows.Forms.ComboBox combo_box_com_port_name;
		private System.Windows.Forms.Label LabelComPortBaudRate;
		private System.Windows.Forms.ComboBox combo_box_com_port_baud_rate;
		private System.Windows.Forms.Button button_ok;
		private System.Windows.Forms.Button button_cancel;
	}
}
