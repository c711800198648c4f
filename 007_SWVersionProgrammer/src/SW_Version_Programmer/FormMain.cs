using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Global_Files;

namespace SW_Version_Programmer
{
	/// <summary>
	/// Programs a software version (.mot S-record file) into an RS/RC robot over a serial port.
	/// Program shows it with the command line arguments (file, port, progress and result); Server
	/// creates it with the same arguments, calls Start_programming and polls m_result and the page
	/// counters without showing it.
	///
	/// Arguments: [0] read-back verify, [1] software version file, [2] COM port, [3] "True" closes the
	/// window when done, [4] communication type ("COMPort"), [5] baud rate, [6] CPU memory size, [7] speed fix.
	/// [0], [4], [6] and [7] are not read: the protocol below has no read-back, one link and one memory layout.
	///
	/// Transfer protocol (the plainest these members support; stubs/Bootloader is the robot's end):
	/// - SoftwareVersionFileConverter turns the file into its image: start address, length, data bytes.
	/// - Start packet: start address (4 bytes), image length (4 bytes), both most significant byte first, check sum.
	/// - Then one packet per page of PAGE_SIZE data bytes (the last page filled up with 0xFF), check sum.
	/// - The check sum closing each packet is Communication's: the inverted low byte of the sum of the other bytes.
	/// - The robot answers each packet with one byte: ACK (0x06) when the check sum is right, else NAK (0x15).
	///   The next packet goes only after an ACK; a NAK, or no answer within ANSWER_TIMEOUT_MS, fails the programming.
	/// </summary>
	public class FormMain : Form
	{
		public enum Programmer_result_type : byte
		{
			PROGRAMMER_RESULT_NOT_SET = 1,
			PROGRAMMER_RESULT_SUCCESS = 2,
			PROGRAMMER_RESULT_FAIL = 3,
		};

		const int ARGS_INDEX_FILE_PATH = 1;
		const int ARGS_INDEX_COM_PORT_NAME = 2;
		const int ARGS_INDEX_FORM_CLOSE = 3;
		const int ARGS_INDEX_COM_PORT_BAUD_RATE = 5;

		const int PAGE_SIZE = 128;
		const int ANSWER_TIMEOUT_MS = 2000;
		const byte ANSWER_ACK = 0x06;

		// 1 while burning, then 2 success or 3 fail (Program returns it as the exit code).
		public volatile byte m_result;
		public string user_info_str = "";

		string[] m_args;
		bool m_console_mode;
		uint m_total_pages_number;
		uint m_received_pages_number;
		Communication m_communication;

		readonly Label label_file = new Label();
		readonly Label label_port = new Label();
		readonly ProgressBar progress_bar = new ProgressBar();
		readonly Label label_result = new Label();
		readonly System.Windows.Forms.Timer timer_progress = new System.Windows.Forms.Timer();

		public FormMain(string[] args)
		{
			m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_NOT_SET;
			m_args = args;
			m_console_mode = (args != null) && (args.Length > 0);

			Text = "SW Version Programmer";
			ClientSize = new Size(460, 150);
			BackColor = Color.White;
			label_file.SetBounds(12, 12, 436, 20);
			label_port.SetBounds(12, 36, 436, 20);
			progress_bar.SetBounds(12, 64, 436, 24);
			label_result.SetBounds(12, 96, 436, 44);
			Controls.AddRange(new Control[] { label_file, label_port, progress_bar, label_result });
			timer_progress.Interval = 100;
			timer_progress.Tick += Timer_progress_tick;
			Load += FormMain_Load;
		}

		private void FormMain_Load(object sender, EventArgs e)
		{
			if (!m_console_mode)
				return;
			label_file.Text = "File: " + m_args[ARGS_INDEX_FILE_PATH];
			label_port.Text = "Port: " + m_args[ARGS_INDEX_COM_PORT_NAME] + ", " + m_args[ARGS_INDEX_COM_PORT_BAUD_RATE] + " baud";
			Start_programming();
			timer_progress.Start();
		}

		private void Timer_progress_tick(object sender, EventArgs e)
		{
			if (m_total_pages_number > 0)
				progress_bar.Value = (int)(m_received_pages_number * 100 / m_total_pages_number);
			if (m_result == (byte)Programmer_result_type.PROGRAMMER_RESULT_NOT_SET)
				return;

			timer_progress.Stop();
			label_result.Text = (m_result == (byte)Programmer_result_type.PROGRAMMER_RESULT_SUCCESS) ? "Programming done" : "Programming failed: " + user_info_str;
			if (m_args[ARGS_INDEX_FORM_CLOSE] == "True")
				Close();
		}

		public uint Get_received_pages_number()
		{
			return m_received_pages_number;
		}

		public uint Get_total_pages_number()
		{
			return m_total_pages_number;
		}

		// Returns at once; the programming runs on its own thread and ends by setting m_result.
		public void Start_programming()
		{
			Thread programming_thread = new Thread(Programming);
			programming_thread.IsBackground = true;
			programming_thread.Start();
		}

		private void Programming()
		{
			string info = "";
			try
			{
				uint address;
				byte[] image = Read_image(m_args[ARGS_INDEX_FILE_PATH], out address);
				m_total_pages_number = (uint)((image.Length + PAGE_SIZE - 1) / PAGE_SIZE);

				m_communication = new Communication(m_console_mode);
				if (!m_communication.Com_port_connect(m_args[ARGS_INDEX_COM_PORT_NAME], m_args[ARGS_INDEX_COM_PORT_BAUD_RATE]))
					throw new IOException("Unable to open the port " + m_args[ARGS_INDEX_COM_PORT_NAME]);

				byte[] start = new byte[9];
				for (int i = 0; i < 4; i++)
				{
					start[i] = (byte)(address >> (24 - 8 * i));
					start[4 + i] = (byte)(image.Length >> (24 - 8 * i));
				}
				Send_packet(start, "start");

				for (int page = 0; page < m_total_pages_number; page++)
				{
					byte[] packet = Enumerable.Repeat((byte)0xFF, PAGE_SIZE + 1).ToArray();
					Array.Copy(image, page * PAGE_SIZE, packet, 0, Math.Min(PAGE_SIZE, image.Length - page * PAGE_SIZE));
					Send_packet(packet, "page " + (page + 1));
					m_received_pages_number++;
				}
			}
			catch (Exception e)
			{
				info = e.Message;
			}

			// The port is free again before the result is told.
			if (m_communication != null)
				m_communication.Com_port_disconnect();
			user_info_str = info;
			m_result = (byte)((info == "") ? Programmer_result_type.PROGRAMMER_RESULT_SUCCESS : Programmer_result_type.PROGRAMMER_RESULT_FAIL);
		}

		// Converts the file; the converter leaves one hex token a line: "1", start address, length, data bytes.
		private byte[] Read_image(string file_path, out uint address)
		{
			if (!File.Exists(file_path))
				throw new FileNotFoundException("The software version file " + file_path + " does not exist");

			// A C data file left by an earlier run is removed first, so a failed conversion cannot read it as this file's.
			File.Delete(Environment.CurrentDirectory + "\\" + "C_Data.txt");
			new SoftwareVersionFileConverter.SoftwareVersionFileConverter().ConvertMotToTxtByExternalProcess(file_path, "SW_Version_Programmer", !m_console_mode);

			string[] tokens = File.ReadAllLines(file_path.Replace(".mot", ".tellera")).Select(line => line.Trim()).Where(line => line != "").ToArray();
			address = Convert.ToUInt32(tokens[1], 16);
			byte[] image = new byte[Convert.ToInt32(tokens[2], 16)];
			for (int i = 0; i < image.Length; i++)
				image[i] = Convert.ToByte(tokens[3 + i], 16);
			return image;
		}

		// Sends a packet closed by the check sum and waits for the robot's ACK.
		private void Send_packet(byte[] packet, string name)
		{
			packet[packet.Length - 1] = m_communication.Communication_check_sum(packet, packet.Length);
			m_communication.Communication_data_receive_buffer_clear();
			m_communication.Communication_data_send(packet, 0, packet.Length);

			DateTime deadline = DateTime.Now.AddMilliseconds(ANSWER_TIMEOUT_MS);
			while (m_communication.Communication_data_receive_buffer_byte_number() == 0)
			{
				if (DateTime.Now > deadline)
					throw new TimeoutException("The robot did not answer the " + name + " packet");
				Thread.Sleep(1);
			}
			if (m_communication.Communication_data_receive_buffer_byte(0) != ANSWER_ACK)
				throw new IOException("The robot refused the " + name + " packet");
		}
	}
}
