// Stand-in for the download component (Downloader.FileDownloader): it downloads a URL to a file
// on a thread of its own with WebClient and raises DownloadedComplete when the file is there.
using System;
using System.Diagnostics;
using System.Net;
using System.Threading;

namespace Downloader
{
    public class FileDownloader
    {
        private readonly string Url;

        public FileDownloader(string aUrl, string aDownloadingTo)
        {
            Url = aUrl;
            DownloadingTo = aDownloadingTo;
        }

        /// <summary>The file the URL is downloaded to.</summary>
        public string DownloadingTo { get; private set; }

        /// <summary>Raised when the download is complete; not raised when it fails.</summary>
        public event EventHandler DownloadedComplete;

        public void Start()
        {
            Thread thread = new Thread(Download);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Download()
        {
            try
            {
                using (WebClient client = new WebClient())
                    client.DownloadFile(Url, DownloadingTo);
            }
            catch (WebException e)
            {
                Trace.WriteLine("FileDownloader " + Url + ": " + e.Message);
                return;
            }
            if (DownloadedComplete != null) DownloadedComplete(this, EventArgs.Empty);
        }
    }
}
