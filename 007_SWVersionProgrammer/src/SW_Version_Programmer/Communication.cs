/*
 * Opens a serial port through COMPort and receives in two stages: the port's data-received
 * callback copies each byte into a 500-entry ring and signals an event, and a background thread
 * started by the constructor moves those bytes into a second 500-byte ring that callers read by
 * index and count. The two threads share only the first ring, its write index and the event.
 * Sending writes a packet either in one call or byte by byte with a spin delay chosen from the
 * application settings.
 */
using System;
using System.IO.Ports;
using System.Threading;
using Global_Files;

namespace SW_Version_Programmer
{
	public class Communication
	{
		// Constants.
		private const int COMMUNICATION_DATA_RECEIVE_BUFFER_INTERRUPT_SIZE = 500;
		private const int COMMUNICATION_DATA_RECEIVE_BUFFER_SIZE = 500;

		// Variables.
		private AutoResetEvent m_communication_data_receive_handler_event = new AutoResetEvent(false);

		/// <summary>
		/// Write index of the first ring, advanced only by the callback; the handler thread keeps
		/// its own read index, and equal indices mean nothing is waiting.
		/// </summary>
		private ushort m_communication_data_receive_buffer_interrupt_index = 0;
		private Int16[] m_communication_data_receive_buffer_interrupt = new Int16[COMMUNICATION_DATA_RECEIVE_BUFFER_INTERRUPT_SIZE];

		/// <summary>
		/// Position for the next stored byte and also the count returned by
		/// Communication_data_receive_buffer_byte_number; after 500 bytes it wraps to 0, so the
		/// count restarts.
		/// </summary>
		private ushort m_communication_data_receive_buffer_index = 0;
		private byte[] m_communication_data_receive_buffer = new byte[COMMUNICATION_DATA_RECEIVE_BUFFER_SIZE];
		private bool m_console_mode;

		public FormDebugWindow m_debug_window;
		public COMPort m_com_port;

		public event UnhandledExceptionEventHandler UnhandledException;

		public Communication(bool console_mode)
		{
			try
			{
				AppDomain currentDomain = AppDomain.CurrentDomain;
				// Adds MyHandler to the whole app domain, once more for each instance constructed.
				currentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);
				// The handler thread starts before m_console_mode is assigned; any exception here
				// is swallowed, leaving the object without a receive thread.
				Thread communication_data_receive_handler_thread = new Thread(new ThreadStart(Communication_data_receive_handler));
				communication_data_receive_handler_thread.IsBackground = (true);
				communication_data_receive_handler_thread.Start();
				m_console_mode = console_mode;
			}
			catch (Exception e)
			{ }
		}

		static void MyHandler(object sender, UnhandledExceptionEventArgs args)
		{
			Exception e = (Exception)args.ExceptionObject;
			Console.WriteLine("MyHandler caught : " + e.Message);
			Console.WriteLine("Runtime terminating: {0}", args.IsTerminating);
		}

		// Disconnect the com port.
		public void Com_port_disconnect()
		{
			try
			{
				if (m_com_port != null && m_com_port.IsOpen())
					m_com_port.Close();
			}
			catch (Exception e)
			{ }
		}

		// Connect the com port.
		public bool Com_port_connect(string com_port_string, string baud_rate_string)
		{
			try
			{
				// Closes the previous port before replacing it, so a reconnect does not leave the
				// old port open.
				if (m_com_port != null)
				{
					m_com_port.Close();
				}

				m_com_port = new COMPort
											(
												com_port_string,
												baud_rate_string,
												new SerialDataReceivedEventHandler(Communication_data_receive), // used to receive to the buffer
												Parity.None,
												8,
												StopBits.One,
												Handshake.None,
												true // enable event handle just ok
											);

				// The result of Open is the connect result; any exception gives false instead.
				return m_com_port.Open(false);
			}
			catch (Exception e)
			{
				return false;
			}
		}

		// Communication check sum.
		internal byte Communication_check_sum(byte[] packet, int length)
		{
			try
			{
				int sum = 0;
				int i = 0;

				// Calculate the sum.
				for (i = 0; i <= (length - 2); i++)
				{
					sum += packet[i];
				}

				// Perform module operation to get the actual byte.
				byte sum_modulo = (byte)(sum % 256);

				// Return the inverted check sum.
				return ((byte)~sum_modulo);
			}
			catch (Exception e)
			{
				return 0;
			}
		}

		// Communication data receive.
		public void Communication_data_receive(object sender, SerialDataReceivedEventArgs e)
		{
			try
			{
				SerialPort serial_port = (SerialPort)sender;

				// Drains every byte waiting on the port, setting the event after each so the
				// handler thread wakes.
				while (serial_port.IsOpen && serial_port.BytesToRead > 0)
				{
					m_communication_data_receive_buffer_interrupt[m_communication_data_receive_buffer_interrupt_index] = (Int16)serial_port.ReadByte();
					m_communication_data_receive_buffer_interrupt_index = (ushort)((m_communication_data_receive_buffer_interrupt_index + 1) % COMMUNICATION_DATA_RECEIVE_BUFFER_INTERRUPT_SIZE);
					m_communication_data_receive_handler_event.Set();
				}
			}
			catch (System.IO.IOException exc)
			{
			}
			catch (Exception exc)
			{
				// Create a new message box.
				FormUserMessageType1 form = new FormUserMessageType1(Properties.Resources.V_mouse_over, Properties.Resources.V_button);

				// Display the communication error message.
				form.Show_message_box(string.Format("Exception trying communicate with the port: \r\n{0}", exc.Message), FormUserMessageType1.Message_type.MESSAGE_TYPE_ERROR, "");
			}
		}

		// Communication data receive buffer clear.
		public void Communication_data_receive_buffer_clear()
		{
			for (short i = 0; i < COMMUNICATION_DATA_RECEIVE_BUFFER_SIZE; i++)
				m_communication_data_receive_buffer[i] = 0;

			// Resetting the index makes the next received byte land at position 0.
			m_communication_data_receive_buffer_index = 0;
		}

		public byte[] Communication_data_receive_buffer()
		{
			// Returns the live array, so its contents keep changing while the handler thread
			// writes.
			return m_communication_data_receive_buffer;
		}

		public byte Communication_data_receive_buffer_byte(ushort buffer_index)
		{
			byte temp_byte = 0;

			// An index of 500 or more returns 0, the same value as a stored zero byte.
			if (buffer_index >= 0 && buffer_index < COMMUNICATION_DATA_RECEIVE_BUFFER_SIZE)
				temp_byte = m_communication_data_receive_buffer[buffer_index];

			return temp_byte;
		}

		public ushort Communication_data_receive_buffer_byte_number()
		{
			return m_communication_data_receive_buffer_index;
		}

		// Communication data receive handler.
		private void Communication_data_receive_handler()
		{
			try
			{
				byte received_byte;
				ushort read_index = 0;

				while (true)
				{
					// Wait for an interrupt event to be received.
					m_communication_data_receive_handler_event.WaitOne();

					// Read all the packets in the buffer interrupt.
					while (m_communication_data_receive_buffer_interrupt_index != read_index)
					{
						// Only the low byte of each Int16 entry is kept.
						received_byte = (byte)m_communication_data_receive_buffer_interrupt[read_index];
						read_index = (ushort)((read_index + 1) % COMMUNICATION_DATA_RECEIVE_BUFFER_INTERRUPT_SIZE);
						m_communication_data_receive_buffer[m_communication_data_receive_buffer_index] = received_byte;
						m_communication_data_receive_buffer_index = (ushort)((m_communication_data_receive_buffer_index + 1) % COMMUNICATION_DATA_RECEIVE_BUFFER_SIZE);
					}
				}
			}
			catch (Exception e)
			{ }
		}

		// Communication data send.
		public void Communication_data_send(byte[] packet, int offset, int count)
		{
			try
			{
				// Send the bytes.
				int communication_delay = !m_console_mode && !Properties.Settings.Default.development_mode ? Properties.Settings.Default.communication_speed_fix_global : Properties.Settings.Default.communication_speed_fix_local;
				if (communication_delay != 0)
				{
					// Each byte goes out in its own Write, followed by an empty loop of delay
					// times 100 iterations; a delay of 0 sends the whole range in one call.
					for (int i = 0; i < count; i++)
					{
						m_com_port.Write(packet, offset + i, 1);

						for (int j = 0; j < communication_delay; j++)
							for (int k = 0; k < 100; k++)
							{ }
					}
				}
				else
				{
					m_com_port.Write(packet, offset, count);
				}
			}
			catch (Exception e)
			{ }
		}
	}
}
