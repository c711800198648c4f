using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// Stand-in for Microsoft SQL Server as Server's SqlAPI reaches it through System.Data.SqlClient:
    /// `SqlServer.exe port user password data_folder [data_file]`.
    /// It answers the TDS protocol (Session.cs) on the local port and does the work in SQLite (Sql.cs):
    /// each catalog is a database file data_folder/CATALOG.db, its tables created from schema.sql
    /// (beside the program) and filled by data_file, T-SQL statements that a run provides.
    /// </summary>
    static class Program
    {
        public static readonly string[] Catalogs = { "SW_ROBOTOOLS", "SW_TESTING", "SW_PRODUCT_LINE", "SW_DATA_GENERAL", "SW_APP_STATISTICS", "SW_ROBOT_OPERATION_DATA" };
        public static string User, Password, Data;

        static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: SqlServer.exe port user password data_folder [data_file]");
                return 1;
            }
            User = args[1];
            Password = args[2];
            Data = Path.GetFullPath(args[3]);
            Directory.CreateDirectory(Data);
            using (SqliteConnection db = Sql.Open(null))
            {
                Sql.Run(db, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
                if (args.Length > 4)
                    Sql.Run(db, Sql.Rewrite(File.ReadAllText(args[4]), null));
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in on port " + args[0] + ", data in " + Data);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
