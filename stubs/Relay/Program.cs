using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;

namespace Relay
{
    /// <summary>
    /// Stand-in for the remote-access relay: the server that joins a robot at a remote station to this
    /// station's Server (Server.HttpClientDevice). `Relay.exe http_port robot_serial station serial_port`
    /// (run with LD_PRELOAD of stubs/serial/libmodemlines.so): the robot on serial_port is the robot side
    /// of the session of robot_serial at station; Server is the other side. It passes the packets that
    /// Server posts to the robot, and keeps what the robot sends until Server reads it.
    ///
    /// HTTP, as HttpClientDevice calls it (each call names robot, station and session):
    /// - GET  /remote_access/open?robot=R&station=S&session=N: the session id as text. N, when it is the
    ///   current session, resumes it; else a new session starts (the bytes of the old one are dropped).
    ///   404 when no robot R is joined at station S.
    /// - POST /remote_access/write?...: the body goes to the robot. GET /remote_access/read?...: the robot's
    ///   bytes since the last read (maybe none). GET /remote_access/close?...: 200, the session stays.
    ///   404 for a robot, station or session other than the current one.
    /// </summary>
    static class Program
    {
        static string robot_serial, station_name;
        static int session_id;
        static SerialPort port;
        static readonly List<byte> from_robot = new List<byte>();

        static void Main(string[] args)
        {
            robot_serial = args[1];
            station_name = args[2];
            port = new SerialPort(args[3], 115200) { ReadTimeout = SerialPort.InfiniteTimeout };
            port.Open();
            new System.Threading.Thread(Read_robot) { IsBackground = true }.Start();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("relay on port {0}: robot {1} at {2} on {3}", args[0], robot_serial, station_name, args[3]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Read_robot()
        {
            var data = new byte[1024];
            while (true)
            {
                int count = port.Read(data, 0, data.Length);
                lock (from_robot)
                    for (int i = 0; i < count; i++)
                        from_robot.Add(data[i]);
            }
        }

        static void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string action = context.Request.Url.AbsolutePath.Replace("/remote_access/", "");
            byte[] reply = new byte[0];
            lock (from_robot)
            {
                int.TryParse(query["session"], out int session);
                if (query["robot"] != robot_serial || query["station"] != station_name || action != "open" && session != session_id)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                switch (action)
                {
                    case "open":
                        if (session != session_id || session == 0)
                        {
                            session_id++;
                            from_robot.Clear();
                        }
                        reply = System.Text.Encoding.ASCII.GetBytes(session_id.ToString());
                        break;
                    case "write":
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        port.Write(body.ToArray(), 0, (int)body.Length);
                        break;
                    case "read":
                        reply = from_robot.ToArray();
                        from_robot.Clear();
                        break;
                    case "close":
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        return;
                }
            }
            context.Response.OutputStream.Write(reply, 0, reply.Length);
        }
    }
}
