using System;
using System.IO.Ports;
using System.Windows.Forms;
using EvnoVex.Properties;

namespace EvnoVex
{
	/// <summary>
	/// Chooses the COM port (one that the system lists, or a name typed in) and its baud rate;
	/// OK keeps them in Settings and opens FormMain.m_serial_port with them.
	/// </summary>
	public partial class Communucation_settings : Form
	{
		public Communucation_settings()
		{
			InitializeComponent();
		}

		private void Communucation_settings_Load(object sender, EventArgs e)
		{
			combo_box_com_port_name.Items.AddRange(SerialPort.GetPortNames());
			combo_box_com_port_name.Text = Settings.Default.com_port_name;
			combo_box_com_port_baud_rate.Text = Settings.Default.com_port_baud_rate;
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			try
			{
				Settings.Default.com_port_name = combo_box_com_port_name.Text;
				Settings.Default.com_port_baud_rate = combo_box_com_port_baud_rate.Text;
				Settings.Default.Save();

				if (FormMain.m_serial_port.IsOpen) FormMain.m_serial_port.Close();
				FormMain.m_serial_port.PortName = Settings.Default.com_port_name;
				FormMain.m_serial_port.BaudRate = Convert.ToInt32(Settings.Default.com_port_baud_rate);
				FormMain.m_serial_port.Open();

				DialogResult = DialogResult.OK;
			}
			catch (Exception EE)
			{
				MessageBox.Show("Cannot open " + combo_box_com_port_name.Text + ": " + EE.Message);
			}
		}
	}
}
