using System;
using System.IO.Ports;
using System.Threading;

namespace Global_Files
{
    /// <summary>
    /// A serial port (System.IO.Ports.SerialPort) that hands its received bytes to the owner's handler,
    /// with the SerialPort as sender. A thread of its own watches for them, as Mono's SerialPort never
    /// raises DataReceived.
    /// </summary>
    public class COMPort
    {
        private readonly SerialPort m_serial_port;
        private readonly SerialDataReceivedEventHandler m_data_received;
        private readonly bool m_enable_event;

        public COMPort(string port_name, string baud_rate, SerialDataReceivedEventHandler data_received,
                       Parity parity, int data_bits, StopBits stop_bits, Handshake handshake, bool enable_event)
        {
            m_serial_port = new SerialPort(port_name, int.Parse(baud_rate), parity, data_bits, stop_bits);
            m_serial_port.Handshake = handshake;
            m_data_received = data_received;
            m_enable_event = enable_event;
        }

        /// <summary>Opens the port; false when it cannot be opened.</summary>
        public bool Open(bool throw_on_error)
        {
            try
            {
                m_serial_port.Open();
            }
            catch (Exception)
            {
                return false;
            }

            if (m_enable_event)
            {
                Thread receive_thread = new Thread(Receive_watch);
                receive_thread.IsBackground = true;
                receive_thread.Start();
            }
            return true;
        }

        public bool IsOpen()
        {
            return m_serial_port.IsOpen;
        }

        public void Close()
        {
            m_serial_port.Close();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            m_serial_port.Write(buffer, offset, count);
        }

        // Calls the handler while bytes wait, until the port is closed.
        private void Receive_watch()
        {
            try
            {
                while (m_serial_port.IsOpen)
                {
                    if (m_serial_port.BytesToRead > 0)
                        m_data_received(m_serial_port, null);
                    else
                        Thread.Sleep(1);
                }
            }
            catch (Exception)
            {
                // The port was closed or lost between the checks.
            }
        }
    }
}
