/*
 * Lets a user pick a firmware file (.hex or .bin) and then either convert hex to bin with an
 * embedded converter or write the file to a target with an external command-line tool: the ST-Link
 * utility, or a flash-loader executable driven over a serial port. Start runs on Load. It makes
 * sure the flash-loader folder exists in both a temp and a reserve location, builds the
 * recent-files list and prepares the shared serial port. Command-line arguments switch on console
 * mode, where Shown arms timer_loading to press Start on its own and the form closes once m_result
 * is settled. Software_version_program_start blocks until the tool exits. For ST-Link,
 * timer_programming_Tick then decides the result from the text the tool printed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.IO.Ports;
using System.Media;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Global_Files;
using EvnoVex.Properties;
using Application = System.Windows.Forms.Application;
using Control = System.Windows.Forms.Control;

namespace EvnoVex
{
    public partial class FormMain : Form
	{
		/// <summary>
		/// Outcome of the latest run, kept as a byte in m_result. Each run resets it to NOT_SET,
		/// and timer_programming_Tick keeps polling while it stays NOT_SET.
		/// </summary>
		public enum Programmer_result_type : byte
        {
			PROGRAMMER_RESULT_NOT_SET = 1,
			PROGRAMMER_RESULT_SUCCESS = 2,
			PROGRAMMER_RESULT_FAIL = 3,
		};

		const string SOFTWARE_VERSIONS_PATH = @"Software Versions\";
		const string APPLICATION_FOLDER = @"RenbeLio\IXVIRO Software Programmer\";

		const int RGS_INDEX_MEMORY_READBACK_VERIFY_ENABLE = 0;

		/// <summary>
		/// Positions in m_args read in console mode: 1 is the firmware path, 2 and 5 are copied
		/// into the COM port settings, and 6 is compared with "BurnBySt".
		/// </summary>
		const int ARGS_INDEX_FILE_PATH = 1;
		const int ARGS_INDEX_COM_PORT_NAME = 2;
		const int ARGS_INDEX_FORM_CLOSE = 3;
		const int ARGS_INDEX_COMMUNICATION_TYPE = 4;
		const int ARGS_INDEX_COM_PORT_BAUD_RATE = 5;
		const int ARGS_INDEX_CPU_TYPE = 6;
		const int ARGS_INDEX_SPEED_FIX = 7;
		const int ARGS_INDEX_VERIFICATION_RETRY_NUMBER = 8;

		const string FTP_CLIENT_USERNAME = "<FTP_USERNAME>";
        const string FTP_CLIENT_PASSWORD = "<FTP_PASSWORD>";
		const string FTP_PROGRAMMER_FILES_DEFAULT_NETWORK = "ftp://203.0.113.10:2120/PC Applications/IXVIRO Software Programmer/Flash Loader Demonstrator/";
		const string FTP_PROGRAMMER_FILES_DEFAULT_LOCAL = "ftp://192.168.100.10/PC Applications/IXVIRO Software Programmer/Flash Loader Demonstrator/";
		const string FTP_PROGRAMMER_FILES_PATH_DEFAULT = "ftp://203.0.113.10:2120/PC Applications/IXVIRO Software Programmer/Flash Loader Demonstrator/";
		const string PROGRAMMER_FILES_DEFAULT_LOCAL_2 = @"C:\RenbeLio\IXVIRO Software Programmer\Flash Loader Demonstrator";

		/// <summary>
		/// Start acts on this value: 0 triggers a download, and 1 or 2 copies the folder that
		/// exists into the location that is missing it.
		/// </summary>
		byte programer_files_source_bitmap = 0; //1 - temp path,  2 - PROGRAMMER_FILES_DEFAULT_LOCAL_2, 3 - 1+2 = both exist
		/// <summary>
		/// USB programming always runs the loader from this folder, so the reserve copy is what
		/// refills it after the temp directory is cleaned.
		/// </summary>
		string local_programer_files_path_folder_temp;
		string local_programer_files_path_folder_reserve;
		/// <summary>
		/// Static flag set by Completed and polled every 10 ms by
		/// download_programmer_cli_files_from_http.
		/// </summary>
		public static bool Download_complete;

		const string HTTP_PROGRAMMER_FILES_DEFAULT_NETWORK = @"http://files.example/rt/Files/IXVIRO Software Programmer.zip";
			
		Process ixviro_programming_process;
        /// <summary>
        /// One port shared by the whole form. The USB radio handler opens and closes it, and a USB
        /// run closes it before the flash loader starts and then reopens it briefly.
        /// </summary>
        public static SerialPort m_serial_port = new SerialPort();
		/// <summary>
		/// Exactly five recent file names, bound as the combo box DataSource and mirrored into the
		/// five software_version_file_name settings.
		/// </summary>
		List<string> m_software_version_file_name;
		string[] m_args;

		bool m_form_close = false;

		string burn_total_time;
		int process_total_time_int = 0;

		DateTime burn_end_time;
		public DateTime burn_start_time;

		public byte m_result;

		public FormUserMessageType1 message_box;
		public byte m_verification_retry_number = 2;

		bool m_console_mode = false;
		/// <summary>
		/// Counts timer_loading ticks. While it is non-zero, Shown no longer arms the auto-start.
		/// </summary>
		byte timer_load_version_elapsed = 0;

		/// <summary>
		/// Set by SortOutputHandler when an empty or null output line arrives, which marks the end
		/// of the tool's output. timer_programming_Tick only judges the result once this is set.
		/// </summary>
		bool programming_result_is_ready = false;
		/// <summary>
		/// Counts timer_programming ticks after output ended without the success text. The
		/// post-increment compare fails the run on the seventh such tick.
		/// </summary>
		byte	programming_result_retry = 0;

		/// <summary>
		/// Wires up file drag-and-drop and derives the temp loader path. Path.GetTempPath already
		/// ends with a separator, so the folder sits directly under temp.
		/// </summary>
		public FormMain(string[] args = null)
		{
			InitializeComponent();

			AllowDrop = true;
			this.DragEnter += FormMain_DragEnter;
			this.DragDrop += FormMain_DragDrop;

			m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_NOT_SET;
			m_args = args; //assign command line args
			local_programer_files_path_folder_temp = Path.GetTempPath() + "Flash Loader Demonstrator";
			local_programer_files_path_folder_reserve = PROGRAMMER_FILES_DEFAULT_LOCAL_2;

		}

		private void FormMain_Load(object sender, EventArgs e)

		{
			Start();
		}

		public void Start(bool burn_via_usb = false, string[] args = null)
		{
			// A later call can supply new arguments. A null keeps the ones given to the
			// constructor.
			if (args != null) m_args = args; //assign command line args

			if(burn_via_usb)
			{
				// Checking the USB button runs its CheckedChanged handler, which opens
				// m_serial_port if it is closed.
				RadioButtonProgrammSoftwareVersionUSB.Checked = true;
				RadioButtonProgrammSoftwareVersionStLink.Checked = false;
				RadioButtonConvertHexToBin.Checked = false;

			}

			if (File.Exists(local_programer_files_path_folder_temp + @"\IXVIROFlashLoader.exe"))
			{
				programer_files_source_bitmap |= 1;
			}

			if (File.Exists(local_programer_files_path_folder_reserve + @"\IXVIROFlashLoader.exe"))
			{
				programer_files_source_bitmap |= 2;
			}

			// Neither copy was found: create the temp folder and start the HTTP download. The
			// returned Task is not awaited, so Start carries on while the download runs.
			if (programer_files_source_bitmap == 0)
			{
				Directory.CreateDirectory(local_programer_files_path_folder_temp);
				download_programmer_cli_files_from_http(HTTP_PROGRAMMER_FILES_DEFAULT_NETWORK, PROGRAMMER_FILES_DEFAULT_LOCAL_2);
			}
			else //copy programmer from 1 location to another 
			if (programer_files_source_bitmap != 3) //unless both folders exist
			{
				// Bit 1 means only the temp copy exists, so it is mirrored to the reserve path.
				// Bitmap 2 copies reserve into temp instead.
				if ((programer_files_source_bitmap & 1) == 1)
				{
					DirectoryCopy(local_programer_files_path_folder_temp, local_programer_files_path_folder_reserve);
				}
				else
				{
					DirectoryCopy(local_programer_files_path_folder_reserve, local_programer_files_path_folder_temp);
				}
			}

			Text = Resources.EVNOVEX_TITLE + "  (Version " + GeneralFunctions.Get_application_version() + ")";

			Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

			BackColor = Color.FromArgb(255, 255, 255);

			message_box = new FormUserMessageType1(Resources.V_mouse_over, Resources.V_button);

			button_software_version_program_start.BackColor = Color.FromArgb(55, 55, 55);

			Settings.Default.Save();

			// Console mode needs at least one argument, and argument 1 must not contain "manual".
			// For example {"x","fw.hex","COM3",...} gives console mode, while {"x","manual"} gives
			// the normal window. Index 0 is never inspected.
			m_console_mode = ((m_args == null) || (m_args.Length == 0) || (m_args[1].Contains("manual")) ? false : true);

			if (m_console_mode)
			{
				combo_box_software_version_file_name.Visible = false;
				text_box_software_version_file_name.Visible = true;
			}
			else
			{
				combo_box_software_version_file_name.Visible = true;
				text_box_software_version_file_name.Visible = false;

				// The list always holds five entries, because Software_version_file_name_update
				// reads indexes 0 to 4.
				m_software_version_file_name = new List<string>(new string[5] {
				Settings.Default.software_version_file_name_1,
				Settings.Default.software_version_file_name_2,
				Settings.Default.software_version_file_name_3,
				Settings.Default.software_version_file_name_4,
				Settings.Default.software_version_file_name_5,
				});

				combo_box_software_version_file_name.DataSource = m_software_version_file_name;
				combo_box_software_version_file_name.Text = m_software_version_file_name[0];

				// The test is a substring check anywhere in the name, the same one
				// Software_version_program_start repeats. A saved empty first slot leaves the
				// start button disabled.
				if((combo_box_software_version_file_name.Text != "") &&
					(combo_box_software_version_file_name.Text.Contains(".hex") ||
					combo_box_software_version_file_name.Text.Contains(".bin")))
				{
			
					button_software_version_program_start.Enabled = true;
				}
			}

			try
			{
				if (m_console_mode)
				{
					text_box_software_version_file_name.Text = m_args[ARGS_INDEX_FILE_PATH];
					Settings.Default.com_port_name = m_args[ARGS_INDEX_COM_PORT_NAME];
					Settings.Default.com_port_baud_rate = m_args[ARGS_INDEX_COM_PORT_BAUD_RATE];
					Settings.Default.Save();

					// The single & evaluates both sides. The port is opened here only when Start
					// was called with burn_via_usb.
					if (!m_serial_port.IsOpen & burn_via_usb)
					{
						if (!m_serial_port.IsOpen)
						{
							m_serial_port.BaudRate = Convert.ToInt32(Settings.Default.com_port_baud_rate);
							m_serial_port.PortName = Settings.Default.com_port_name;
							m_serial_port.RtsEnable = false;
							m_serial_port.DtrEnable = false;
							m_serial_port.Open();
							RadioButtonProgrammSoftwareVersionUSB.Enabled = true;
							RadioButtonProgrammSoftwareVersionUSB.Checked = true;
						}
					}
				}
				else
				{
					// In the normal window, the port is configured only if the saved name is among
					// the ports present now. It is not opened here; checking the USB option opens
					// it.
					for(int i = 0;i < SerialPort.GetPortNames().Length;i++)
					{
						if(SerialPort.GetPortNames()[i] == Settings.Default.com_port_name)
						{
							if (!m_serial_port.IsOpen)
							{
								m_serial_port.BaudRate = Convert.ToInt32(Settings.Default.com_port_baud_rate);
								m_serial_port.PortName = Settings.Default.com_port_name;
								m_serial_port.RtsEnable = false;
								m_serial_port.DtrEnable = false;
								RadioButtonProgrammSoftwareVersionUSB.Enabled = true;
							}

							break;
						}
					}
				}
			}
			catch(Exception EE)
			{
				// Catches any failure in this block, such as a missing argument index or a
				// baud-rate string that is not a number.
				message_box.Show_message_box("Error trying to run Console Mode: " + String.Format("{0}", EE.Message), FormUserMessageType1.Message_type.MESSAGE_TYPE_ERROR);
			}
		}

		private void FormMain_DragEnter(object sender, DragEventArgs e)
		{

			// Only file drops get the Copy effect. Anything else keeps the effect None, so
			// DragDrop is never raised for it.
			if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy;   // Okay

		}

		private void FormMain_DragDrop(object sender, DragEventArgs e)
		{

			try
			{
				// Extract the data from the DataObject-Container into a string list
				string[] FileList = (string[])e.Data.GetData(DataFormats.FileDrop);
				string filename = "";

				if (FileList.Length > 0)
				{
					// Only the first of several dropped files is used, and its extension is not
					// checked here.
					filename = FileList[0].ToString();

					Software_version_file_name_update(filename);
					Settings.Default.Save();
				}

			}
			catch (Exception EE)
			{
				message_box.Show_message_box(User_error_message(3, EE.Message), FormUserMessageType1.Message_type.MESSAGE_TYPE_ERROR);
			}
		}

		private void FormMain_timer_tick(object sender, EventArgs e)
		{

		}

		public void User_information_clear()
        {
            // May be called from another thread. Invoke reruns this method on the UI thread.
            if (rich_text_box_user_information.InvokeRequired)
            {
                rich_text_box_user_information.Invoke(new Action(User_information_clear));
            }
            else
            {
                rich_text_box_user_information.Clear();

				progress_bar_programmer_status.Value = 0;

				// Resets the start time that Time_stats_set_total_time subtracts from.
				burn_start_time = DateTime.Now;
				TextBoxStartTime.Text = burn_start_time.ToString("HH:mm:ss");
				TextBoxStopTime.Text = "";
				TextBoxProcessTime.Text = "";

				// Forces a repaint now, because the programming run that follows blocks the UI
				// thread.
				TextBoxStartTime.Update();
				TextBoxStopTime.Update();
				TextBoxProcessTime.Update();
			}
        }

        public void User_information_display(string str, Color font_color, bool new_line)
        {
			if (new_line) str += Environment.NewLine;

			if (rich_text_box_user_information.InvokeRequired)
            {
                rich_text_box_user_information.Invoke(new Action<string, Color, bool>(User_information_display), str, font_color, new_line);
            }
            else
            {
                // The colour is set before AppendText so that it applies to the appended text. The
                // caret is then moved to the end and scrolled into view.
                rich_text_box_user_information.SelectionColor = font_color;
                rich_text_box_user_information.AppendText(str);
                rich_text_box_user_information.SelectionStart = rich_text_box_user_information.Text.Length;
                rich_text_box_user_information.ScrollToCaret();
                rich_text_box_user_information.Refresh();
            }
        }

        /// <summary>
        /// Runs the whole programming step synchronously. Afterwards, an ST-Link run that has not
        /// already failed hands the verdict to timer_programming. Any other outcome in console mode
        /// closes the form after 250 ms.
        /// </summary>
        private void button_software_version_program_start_Click(object sender, EventArgs e)
        {
			rich_text_box_user_information.BackColor = SystemColors.Control;
			GeneralFunctions.InstallUpdateSyncWithInfo(false);

			User_information_clear();

			Software_version_program_start();

			if (RadioButtonProgrammSoftwareVersionStLink.Checked && (m_result != (byte)Programmer_result_type.PROGRAMMER_RESULT_FAIL))
			{
				timer_programming.Enabled = true;
			}
			else
			{
				if (m_console_mode)
				{
					Thread.Sleep(250);
					Close();
				}
			}
			
			
			
		}

		/// <summary>
		/// Chooses the file name from the read-only text box in console mode or from the combo box
		/// otherwise, builds the command for the selected option, runs it and sets m_result. Unless
		/// it failed, ST-Link leaves m_result at NOT_SET for the timer to decide.
		/// </summary>
		public void Software_version_program_start()
		{
			m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_NOT_SET; //reset

			string software_version_file_name;

			if (m_console_mode)
			{
				software_version_file_name = text_box_software_version_file_name.Text;
			}
			else
			{
			
				software_version_file_name = combo_box_software_version_file_name.Text;
			}


			bool programming_ready = false;
			if ((software_version_file_name != "") &&
					(software_version_file_name.Contains(".hex") ||
					software_version_file_name.Contains(".bin")))

			{
				programming_ready = true;
			}
	

			if (!programming_ready)
			{
				message_box.Show_message_box("Software Version is missing", FormUserMessageType1.Message_type.MESSAGE_TYPE_ERROR);
			}

			// Argument 6 equal to "BurnBySt" enables the ST-Link option.
			if(m_args != null && m_args.Length > ARGS_INDEX_CPU_TYPE && m_args[ARGS_INDEX_CPU_TYPE] == "BurnBySt")
			{
				RadioButtonProgrammSoftwareVersionStLink.Enabled = true;
			}


			if (programming_ready)
			{
				try
				{
					string arguments = "";

					if (RadioButtonProgrammSoftwareVersionUSB.Checked)
					{
						// Pulses RTS and DTR on the shared port, then closes it before the flash
						// loader, which is given the same port number, runs.
						m_serial_port.RtsEnable = true;
				Thread.Sleep(50);
						m_serial_port.DtrEnable = true;
						Thread.Sleep(100);
						m_serial_port.DtrEnable = false;
				Thread.Sleep(50);
						m_serial_port.RtsEnable = false;
						m_serial_port.Close();
						
						
					}

					ixviro_programming_process = new Process();

					ProcessStartInfo start_info = ixviro_programming_process.StartInfo;


					// Conversion wins whenever it is selected and the name contains ".hex". The
					// converter is an embedded resource written to the temp directory on every
					// run.
					if (RadioButtonConvertHexToBin.Checked && software_version_file_name.Contains(".hex"))
					{
						start_info.Arguments = " " + "\"" + software_version_file_name + "\"";

						User_information_display("Start Convertation HEX to BIN Process" + "\n", Color.Black, true);

						string path = Path.GetTempPath() + @"\hex2bin.exe";
						File.WriteAllBytes(path, Resources.hex2bin);
						start_info.FileName = path;
					}
					else if (RadioButtonProgrammSoftwareVersionStLink.Checked) //st-link
					{
						string path = @"C:\Program Files (x86)\STMicroelectronics\IXVIRO32 ST-LINK Utility\ST-LINK Utility\";
						string file_name = "ST-LINK_CLI.exe";



						// Tries the "Program Files (x86)" install first, then the same path
						// without " (x86)". If neither exists, the run is marked FAIL and returns
						// before any process starts, so the click handler does not arm
						// timer_programming.
						if (Directory.Exists(path))
						{
							start_info.FileName = path + file_name;
						}
						else if (Directory.Exists(path.Replace(" (x86)","")))
						{
							start_info.FileName = path.Replace(" (x86)", "") + file_name;
						}
						else
						{
							MessageBox.Show("ST-LINK Utility Not Installed." + "\n" + " Please install it and try again.");
							m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_FAIL;
							return;
						}

						string cpu_type = "";

						// A .bin file gets an explicit load address of 0x8000000 appended after
						// its name; a .hex file gets none.
						if (software_version_file_name.Contains(".bin"))
						{
							cpu_type = " 0x8000000"; //start address for bin files
						}

						// timer_programming_Tick later searches this tool's output for
						// "Programming Complete." and "Verification...OK".
						start_info.Arguments = " -c SWD SWCLK=8 UR -P" + " \"" + software_version_file_name + "\"" + cpu_type + "  -V \"after_programming\" -Rst";

						User_information_display("Start Programming using ST-Link." + "\n", Color.Black, true);

					}
					else if (RadioButtonProgrammSoftwareVersionUSB.Checked) //USB
					{
						string path = local_programer_files_path_folder_temp;

						start_info.FileName = path + @"\IXVIROFlashLoader.exe";

						// Substring(3) drops the first three characters of the port name, so
						// "COM7" becomes "7". The baud rate is fixed at 115200 whatever the
						// settings hold.
						start_info.Arguments = " -c --pn " + Settings.Default.com_port_name.Substring(3) + " --br 115200" + " -i " + "IXVIRO32_High-density_256K" + " -e --all" + " -d --a 08000000" + " --fn " + "\"" + software_version_file_name + "\"";

						User_information_display("Start Programming using USB." + "\n", Color.Black, true);
					}



					if (RadioButtonProgrammSoftwareVersionUSB.Checked)
					{
						// The USB loader runs through the shell without redirection, so only its
						// exit code is judged: any non-zero value means FAIL.
						start_info.UseShellExecute = true;

						ixviro_programming_process.Start();
						ixviro_programming_process.WaitForExit();
						if (ixviro_programming_process.ExitCode != 0) m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_FAIL;

						ixviro_programming_process.Close();

						// After the loader exits, the port is reopened for a 100 ms DTR pulse with
						// RTS low and then closed again.
						m_serial_port.Open();
						m_serial_port.RtsEnable = false;
						m_serial_port.DtrEnable = true;
						Thread.Sleep(100);
						m_serial_port.DtrEnable = false;
						m_serial_port.Close();
					}
					else //using HEX2BIN or ST-LINK
					{
						// Redirecting the streams requires UseShellExecute false. The handlers are
						// attached before Start, and asynchronous reading begins after it.
						start_info.UseShellExecute = false;

						start_info.CreateNoWindow = true;
						start_info.RedirectStandardError = true;
						start_info.RedirectStandardInput = true;
						start_info.RedirectStandardOutput = true;

						ixviro_programming_process.OutputDataReceived += new DataReceivedEventHandler(SortOutputHandler);
						ixviro_programming_process.ErrorDataReceived += (s, a) => { if (!String.IsNullOrEmpty(a.Data)) User_information_display(a.Data, Color.Black, true); };

						ixviro_programming_process.Start();

						ixviro_programming_process.BeginOutputReadLine();
						ixviro_programming_process.BeginErrorReadLine();
						// Polls on the UI thread with DoEvents so the form repaints and appends
						// output lines. The bar gains 1 per 200 ms, reaching 100 after about 20 s,
						// and is forced to 100 when the tool exits.
						while (!ixviro_programming_process.HasExited)
						{
							Thread.Sleep(200);
							Application.DoEvents();

							if (progress_bar_programmer_status.Value < 100)
							{
								progress_bar_programmer_status.Value += 1;
							}
						}

						if (progress_bar_programmer_status.Value < 100) progress_bar_programmer_status.Value = 100;
						// The exit code is ignored for ST-Link. Its result is left for
						// timer_programming_Tick.
						if (!RadioButtonProgrammSoftwareVersionStLink.Checked && ixviro_programming_process.ExitCode != 0) m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_FAIL;

						ixviro_programming_process.Close();
					}

					Time_stats_set_total_time();
					User_information_display("Programming complete." + "\n", Color.Black, true);

					// Only the USB and conversion paths set SUCCESS here, and only when nothing
					// has set FAIL.
					if (!RadioButtonProgrammSoftwareVersionStLink.Checked && (m_result != (byte)Programmer_result_type.PROGRAMMER_RESULT_FAIL))
					{
						m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_SUCCESS;
					}

				}
				catch (Exception EE)
				{
					// Any exception, including one from the serial-port calls, shows the full
					// exception text and marks the run FAIL.
					MessageBox.Show(EE.ToString());
					m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_FAIL;
				}
			}

		}

		/// <summary>
		/// Forwards each non-empty line to the information box. An empty line, or the null sent
		/// when the stream closes, sets programming_result_is_ready.
		/// </summary>
		private void SortOutputHandler(object sendingProcess,DataReceivedEventArgs outLine)
		{
			if (!String.IsNullOrEmpty(outLine.Data))
			{
				User_information_display(outLine.Data, Color.Black, true);
			}
			else
			{
				programming_result_is_ready = true;
			}
		}

		/// <summary>
		/// Moves file_name to the front of the recent list and keeps five entries. For [a,b,c,d,e],
		/// updating with c gives [c,a,b,d,e]; a new f drops the last entry and gives [f,a,b,c,d].
		/// In console mode the list is null and nothing happens.
		/// </summary>
		private void Software_version_file_name_update(string file_name)
		{
			if (m_software_version_file_name == null) return;

			if (m_software_version_file_name.Contains(file_name))
			{
				m_software_version_file_name.RemoveAt(m_software_version_file_name.LastIndexOf(file_name));
			}
			else
			{
				m_software_version_file_name.RemoveAt(m_software_version_file_name.Count - 1);
			}

			m_software_version_file_name.Insert(0, file_name);

			if (m_software_version_file_name.Count > 5) m_software_version_file_name.RemoveRange(5, m_software_version_file_name.Count - 5);


			// Mono raises SelectedIndexChanged inside these sets, which would call back here without end,
			// and keeps the old index: the chosen file, now first, is selected here.
			combo_box_software_version_file_name.SelectedIndexChanged -= combo_box_software_version_file_name_SelectedIndexChanged;
			combo_box_software_version_file_name.DataSource = null;
			combo_box_software_version_file_name.DataSource = m_software_version_file_name;
			combo_box_software_version_file_name.SelectedIndex = 0;
			combo_box_software_version_file_name.SelectedIndexChanged += combo_box_software_version_file_name_SelectedIndexChanged;

			// Only copies the entries into the settings. Callers call Settings.Default.Save
			// afterwards.
			Settings.Default.software_version_file_name_1 = m_software_version_file_name[0];
			Settings.Default.software_version_file_name_2 = m_software_version_file_name[1];
			Settings.Default.software_version_file_name_3 = m_software_version_file_name[2];
			Settings.Default.software_version_file_name_4 = m_software_version_file_name[3];
			Settings.Default.software_version_file_name_5 = m_software_version_file_name[4];

			combo_box_software_version_file_name.Update();
		}

        private void button_open_file_Click(object sender, EventArgs e)
        {
            OpenFileDialog fd = new OpenFileDialog();
            fd.InitialDirectory = Settings.Default.software_version_file_name_1;
            fd.Filter = "IXVIRO32 Firmware Files(*.hex;*.bin)|*.hex;*.bin|All files (*.*)|*.*";
            fd.RestoreDirectory = true;
            fd.Multiselect = false;

            string source_code_firmware_path = @"K:\Engineering\Software\Release Versions\RX\configuration 1\Test Versions";

            // Dir with the Directory attribute returns a non-empty name only when that folder can
            // be reached. Otherwise the dialog starts with no initial directory.
            if (!String.IsNullOrEmpty(Microsoft.VisualBasic.FileSystem.Dir(source_code_firmware_path, Microsoft.VisualBasic.FileAttribute.Directory)))
            {
                fd.InitialDirectory = source_code_firmware_path;
            }
            else
            {
                fd.InitialDirectory = "";
            }

            if (fd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string path = fd.FileName;

                    // The update call then moves the chosen path to index 0 and selects it.
                    combo_box_software_version_file_name.Text = path;
                    Software_version_file_name_update(path);
                    Settings.Default.Save();
                    button_software_version_program_start.Enabled = true;
                }
                catch (Exception EE)
                {
                    message_box.Show_message_box(User_error_message(1, EE.Message), FormUserMessageType1.Message_type.MESSAGE_TYPE_ERROR);
                }
            }
        }

        /// <summary>
        /// Builds text such as "Error 3", a line break, and then the message, if one is given.
        /// </summary>
        private string User_error_message(short error_number, string message = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Error " + Convert.ToString(error_number) + Environment.NewLine);

            if (message != null) sb.Append(message);

            return (sb.ToString());
        }


		private void combo_box_software_version_file_name_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Fires when the selection changes. Software_version_file_name_update detaches this
			// handler while it rebinds the list, so it does not call itself again.
			string file_name = combo_box_software_version_file_name.Text;

			if (file_name != "")
			{
				
				Software_version_file_name_update(combo_box_software_version_file_name.Text);
			}
			
			Settings.Default.Save();
		}

		/// <summary>
		/// Stamps the end time and the elapsed time since burn_start_time. For example, a start of
		/// 10:00:00 and an end 12.5 s later show "12.50 Sec", and process_total_time_int becomes
		/// 12.
		/// </summary>
		public void Time_stats_set_total_time()
		{
			burn_end_time = DateTime.Now;
			TextBoxStopTime.Text = burn_end_time.ToString("HH:mm:ss");

			TimeSpan ts = burn_end_time.Subtract(burn_start_time);
			burn_total_time = string.Format("{0} Sec", ts.TotalSeconds.ToString("N2"));

			process_total_time_int = (int)ts.TotalSeconds;
			TextBoxProcessTime.Text = burn_total_time;
		}

		/// <summary>
		/// Resets the same timing fields as User_information_clear, without clearing the text or
		/// the progress bar.
		/// </summary>
		public void Time_stats_initialize()
		{
			//initialize counter
			burn_start_time = DateTime.Now;
			TextBoxStartTime.Text = burn_start_time.ToString("HH:mm:ss");
			TextBoxStopTime.Text = "";
			TextBoxProcessTime.Text = "";
		}

		private void FormMain_Shown(object sender, EventArgs e)
		{
			// Arms the auto-start only in console mode, and only before any loading tick has
			// counted.
			if(m_console_mode && (timer_load_version_elapsed == 0))
			{
				timer_loading.Enabled = true;
			}

		}

		private void timer_loading_Tick(object sender, EventArgs e)
		{
			// The designer sets no Interval, so the default of 100 ms applies. The simulated click
			// fires on the third tick, roughly 300 ms after Shown.
			if (++timer_load_version_elapsed >= 3)
			{
				timer_loading.Enabled = false;
				button_software_version_program_start_Click(null, null);
			}
		}

		private void communicationSettingsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Communucation_settings CS = new Communucation_settings();
			CS.ShowDialog();

			// After the settings dialog closes, an open shared port enables and selects the USB
			// option.
			if (m_serial_port.IsOpen)
			{
				RadioButtonProgrammSoftwareVersionUSB.Enabled = true;
				RadioButtonProgrammSoftwareVersionUSB.Checked = true;
			}
			
		}

		private string GetAppResourcesPath(string relativePath)
		{
			string outpath = Path.Combine(Application.StartupPath, "Resources");
			// Removes "\bin\Debug\" from the path so it points into the project folder.
			// relativePath is appended as-is, so it must begin with a separator.
			return outpath.Replace(@"\bin\Debug\",@"\") + relativePath;
		}

		private void download_programmer_cli_files_from_ftp()
		{
			NetworkCredential credentials = new NetworkCredential(FTP_CLIENT_USERNAME, FTP_CLIENT_PASSWORD);

			string remotePath = FTP_PROGRAMMER_FILES_DEFAULT_NETWORK;
			DownloadFtpDirectory(remotePath, credentials, local_programer_files_path_folder_temp);
		}

		/// <summary>
		/// Starts an asynchronous download and polls Download_complete every 10 ms.
		/// DownloadFileCompleted is also raised on error or cancel, so the loop ends either way.
		/// Exceptions raised while starting the download are swallowed.
		/// </summary>
		public async static Task download_programmer_cli_files_from_http(string uri, string local_path)
		{
			try
			{
				Download_complete = false;
				WebClient webClient = new WebClient();
				webClient.Credentials = new NetworkCredential("<HTTP_USERNAME>", "<HTTP_PASSWORD>");
				webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
				webClient.DownloadFileAsync(new Uri(uri), local_path);

				while (!Download_complete)
				{
					await Task.Delay(10);
				}
			}
			catch
			{

			}
		}

		private static void Completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			Download_complete = true;
		}

		/// <summary>
		/// Lists a directory in Unix-style detail lines and mirrors it recursively into localPath.
		/// Splitting into at most 9 tokens keeps spaces inside the name, which is token 8. A
		/// permissions field starting with 'd' marks a subdirectory.
		/// </summary>
		private void DownloadFtpDirectory(string url, NetworkCredential credentials, string localPath)
		{
			FtpWebRequest listRequest = (FtpWebRequest)WebRequest.Create(url);
			listRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
			listRequest.Credentials = credentials;

			List<string> lines = new List<string>();

			using (FtpWebResponse listResponse = (FtpWebResponse)listRequest.GetResponse())
			using (Stream listStream = listResponse.GetResponseStream())
			using (StreamReader listReader = new StreamReader(listStream))
			{
				while (!listReader.EndOfStream)
				{
					lines.Add(listReader.ReadLine());
				}
			}

			foreach (string line in lines)
			{
				string[] tokens =
					line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
				string name = tokens[8];
				string permissions = tokens[0];

				string localFilePath = Path.Combine(localPath, name);
				// Skips any entry whose name resolves outside localPath, such as "../x".
				if (!IsPathInsideFolder(localPath, localFilePath))
				{
					continue;
				}
				string fileUrl = url + name;

				if (permissions[0] == 'd')
				{
					if (!Directory.Exists(localFilePath))
					{
						Directory.CreateDirectory(localFilePath);
					}

					DownloadFtpDirectory(fileUrl + "/", credentials, localFilePath);
				}
				else
				{
					FtpWebRequest downloadRequest = (FtpWebRequest)WebRequest.Create(fileUrl);
					downloadRequest.Method = WebRequestMethods.Ftp.DownloadFile;
					downloadRequest.Credentials = credentials;

					using (FtpWebResponse downloadResponse =
							(FtpWebResponse)downloadRequest.GetResponse())
					using (Stream sourceStream = downloadResponse.GetResponseStream())
					using (Stream targetStream = File.Create(localFilePath))
					{
						// Copies the file in 10 KB blocks until Read returns 0.
						byte[] buffer = new byte[10240];
						int read;
						while ((read = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
						{
							targetStream.Write(buffer, 0, read);
						}
					}
				}
			}
		}

		private static bool IsPathInsideFolder(string baseFolder, string path)
		{
			// Appending the separator stops "C:\a" from matching "C:\ab". The comparison ignores
			// case, and an empty base means the current directory.
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		private void RadioButtonProgrammSoftwareVersionUSB_CheckedChanged(object sender, EventArgs e)
		{
			// Checking the USB option opens the shared port, and unchecking it closes the port.
			if (RadioButtonProgrammSoftwareVersionUSB.Checked)
			{
				if (!m_serial_port.IsOpen)
				{
					m_serial_port.Open();
				}
			}
			else
			{
				if (m_serial_port.IsOpen)
				{
					m_serial_port.Close();
				}

			}
		}

		private void timer_programming_Tick(object sender, EventArgs e)
		{
			// Waits until the ST-Link output has ended. Success requires both markers in the
			// information box while ST-Link is still selected. Otherwise each further tick counts
			// toward the retry limit.
			if(programming_result_is_ready)
			{
					if(rich_text_box_user_information.Text.Contains("Programming Complete.") && rich_text_box_user_information.Text.Contains("Verification...OK") && RadioButtonProgrammSoftwareVersionStLink.Checked)
					{
						m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_SUCCESS;
					}
					else if(programming_result_retry++ > 5)
					{
						m_result = (byte)Programmer_result_type.PROGRAMMER_RESULT_FAIL;
						rich_text_box_user_information.BackColor = Color.Salmon;
						User_information_display("Programming failed" + "\n", Color.Black, true);
					}

					// Once a result is set, the flag, the timer and the retry counter are reset
					// for the next run. In console mode the form closes after 250 ms.
					if (m_result != (byte)Programmer_result_type.PROGRAMMER_RESULT_NOT_SET)
					{
						programming_result_is_ready = false;
						timer_programming.Enabled = false;
						programming_result_retry = 0;

						if (m_console_mode)
						{
							Thread.Sleep(250);
							Close();
						}
					}
			}
		}

		private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{

			}
		}

		/// <summary>
		/// Recursively copies every file and subfolder, overwriting files that already exist in the
		/// target.
		/// </summary>
		private void DirectoryCopy(string sourceDir, string targetDir)
		{
			Directory.CreateDirectory(targetDir);

			foreach (var file in Directory.GetFiles(sourceDir)) File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);

			foreach (var directory in Directory.GetDirectories(sourceDir)) DirectoryCopy(directory, Path.Combine(targetDir, Path.GetFileName(directory)));
		}
	}
}
