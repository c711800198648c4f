using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Server.API
{
    /// <summary>
    /// Files on the HTTP file server.
    /// </summary>
    public static class HttpAPI
    {
        /// <summary>
        /// Downloads url into local_path. completed runs when the download ends, is cancelled or
        /// fails; progress runs as bytes arrive. Cancelling the token stops the download.
        /// </summary>
        public static async Task File_download(string url, string local_path, string user_name, string password, CancellationToken token = default(CancellationToken),
                                               Action<object, AsyncCompletedEventArgs> completed = null, Action<object, DownloadProgressChangedEventArgs> progress = null)
        {
            using (WebClient client = new WebClient { Credentials = new NetworkCredential(user_name, password) })
            using (token.Register(client.CancelAsync))
            {
                if (completed != null)
                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(completed);
                if (progress != null)
                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(progress);
                await client.DownloadFileTaskAsync(new Uri(url), local_path);
            }
        }

        /// <summary>
        /// Size in bytes that the server gives for url.
        /// </summary>
        public static async Task<int> File_size(string url, string user_name = null, string password = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";
            if (user_name != null)
                request.Credentials = new NetworkCredential(user_name, password);
            using (WebResponse response = await request.GetResponseAsync())
                return (int)response.ContentLength;
        }
    }
}
