using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Server.Events;

namespace Server.API
{
    /// <summary>
    /// Files on the FTP file server, reached with one account (passive mode).
    /// </summary>
    public class FtpAPI
    {
        // A line of a directory listing in the Unix form ("drwxr-xr-x 1 owner group 4096 Jan 01 10:00 name")
        // or in the Windows form ("01-02-24  10:30AM  <DIR>  name" / "... 1234 name").
        static readonly Regex Listing_line = new Regex(
            @"^(?:(?:(?<dir>d)|-)\S+\s+\d+\s+\S+\s+\S+\s+(?<size>\d+)\s+\w+\s+\d+\s+[\d:]+|\d\d-\d\d-\d\d\s+\d\d:\d\d[AP]M\s+(?:(?<dir><DIR>)|(?<size>\d+)))\s+(?<name>[^\r\n]+)",
            RegexOptions.Multiline);

        readonly NetworkCredential Credentials;

        public FtpAPI(string user_name, string password)
        {
            Credentials = new NetworkCredential(user_name, password);
        }

        FtpWebRequest Request(string path, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(path);
            request.Method = method;
            request.Credentials = Credentials;
            request.UsePassive = true;
            request.UseBinary = true;
            return request;
        }

        /// <summary>
        /// Size of the file in bytes; 0 when the server does not give it (no such file).
        /// </summary>
        public int File_size(string path)
        {
            try
            {
                using (WebResponse response = Request(path, WebRequestMethods.Ftp.GetFileSize).GetResponse())
                    return (int)response.ContentLength;
            }
            catch (WebException ex)
            {
                Logger.Log.ErrorFormat("FTP size of {0} failed: {1}", path, ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Downloads path into local_path, publishing the progress against file_size. Cancelling
        /// the token stops it and leaves what arrived so far.
        /// </summary>
        public void File_download(string path, string local_path, bool use_binary, int file_size, CancellationToken token = default(CancellationToken))
        {
            FtpWebRequest request = Request(path, WebRequestMethods.Ftp.DownloadFile);
            request.UseBinary = use_binary;
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = File.Create(local_path))
            {
                byte[] buffer = new byte[8192];
                long received = 0;
                int read, percent = 0;
                while (!token.IsCancellationRequested && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    received += read;
                    if (file_size > 0 && received * 100 / file_size > percent)
                    {
                        percent = (int)(received * 100 / file_size);
                        Manager.Publish(new UpdateProgressBarEvent(GlobalVariables.ProcesState.file_download, percent, Path.GetFileName(path)));
                    }
                }
            }
        }

        /// <summary>
        /// The files directly in folder_path (a path ending with "/"), by name.
        /// </summary>
        public List<GlobalVariables.FtpFileInfoType> Get_info_files(string folder_path)
        {
            return Get_files(folder_path, "", false);
        }

        /// <summary>
        /// Every file under folder_path, by path relative to it ("sub/name").
        /// </summary>
        public List<GlobalVariables.FtpFileInfoType> Get_all_files(string folder_path)
        {
            return Get_files(folder_path, "", true);
        }

        List<GlobalVariables.FtpFileInfoType> Get_files(string folder_path, string sub_folder, bool recursive)
        {
            List<GlobalVariables.FtpFileInfoType> files = new List<GlobalVariables.FtpFileInfoType>();
            string listing;
            using (WebResponse response = Request(folder_path + sub_folder, WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                listing = reader.ReadToEnd();
            foreach (Match entry in Listing_line.Matches(listing))
            {
                string name = entry.Groups["name"].Value.Trim();
                if (name == "." || name == "..")
                    continue;
                if (!entry.Groups["dir"].Success)
                {
                    DateTime date_time;
                    using (FtpWebResponse response = (FtpWebResponse)Request(folder_path + sub_folder + name, WebRequestMethods.Ftp.GetDateTimestamp).GetResponse())
                        date_time = response.LastModified;
                    files.Add(new GlobalVariables.FtpFileInfoType(sub_folder + name, date_time, long.Parse(entry.Groups["size"].Value)));
                }
                else if (recursive)
                    files.AddRange(Get_files(folder_path, sub_folder + name + "/", true));
            }
            return files;
        }
    }
}
