using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Server;
using Server.Events;
using Xunit;
using static Server.GlobalVariables;

namespace Tests
{
    /// <summary>Server's remote access: a robot reached through the relay stand-in (stubs/Relay) over HttpClientDevice.</summary>
    public class ServerRemoteAccessTests
    {
        // Starts the serial pair and the relay joining robot_serial at station on COM101; Server is pointed at it.
        static Process[] Start_relay(string folder, string robot_serial, string station)
        {
            Process pair = Run.SerialPair(folder, "COM101", "COM102");
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var relay = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Relay.exe")}\" {port} {robot_serial} {station} COM101")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            relay.StandardOutput.ReadLine();
            HTTP_ROBOTOOLS_SERVER_DNS_MAIN = "http://localhost:" + port;
            return new[] { relay, pair };
        }

        static RemoteAccessEvent Remote_access(string robot_serial, string station)
        {
            var results = new BlockingCollection<RemoteAccessEvent>();
            EventHandler<BaseEventArgs> subscriber = (sender, e) => { if (e is RemoteAccessEvent r && !r.Update_progress) results.Add(r); };
            Publisher.Instance.Raise_custom_event += subscriber;
            try
            {
                Manager.Remote_access(true, robot_serial, station);
                Assert.True(results.TryTake(out RemoteAccessEvent result, 10000));
                return result;
            }
            finally { Publisher.Instance.Raise_custom_event -= subscriber; }
        }

        [Fact]
        public void Remote_access_to_a_robot_the_relay_does_not_join_is_refused_and_the_robot_link_returns_to_serial()
        {
            Process[] processes = Start_relay(Run.NewFolder(), "RK0042", "Lab");
            try
            {
                Manager.Add_new_device(DeviceType.Robot, ConnectionType.Serial_port, RobotType.RK_robot, "COM99");
                RemoteAccessEvent result = Remote_access("RK0099", "Lab");
                Assert.False(result.Is_connected);
                Assert.Equal(ConnectionType.Serial_port, Manager.Devices[(int)DeviceType.Robot].Connection_type);
            }
            finally
            {
                foreach (Process process in processes) process.Kill();
            }
        }
    }
}
