/*
 * Streams an HTTP response into a file on a background thread. Start spawns Download, which copies
 * the body in 8192-byte blocks and raises DataReceived after each block. It then raises Finished
 * when the body ends, or ExceptionHandle when anything throws. Stop sets a volatile flag and
 * aborts the request, and the flag suppresses every later event. All events run on the download
 * thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
namespace ZenneVio.RenmeVex.Utils.HttpDownload
{
    public class DownFileInfo
    {
        /// <summary>
        /// The whole file's length in bytes.
        /// </summary>
        public int TotalSize;
    }

    public class DownLoadEventArgs : EventArgs
    {
        /// <summary>
        /// The bytes of this block.
        /// </summary>
        public int ReadCount;
        public DownFileInfo DownFileInfo;
    }

    /// <summary>
    /// Downloads a file over HTTP on a background thread.
    /// </summary>
    public class DownloadFile
    {
        public event EventHandler<DownLoadEventArgs> DataReceived;
        public event EventHandler Finished;
        public event EventHandler ExceptionHandle;
        /// <summary>
        /// True: an existing file at the path is overwritten.
        /// </summary>
        public bool OverrideFile = false;

        private string m_url;
        private string m_path;
        private HttpWebRequest m_request;
        /// <summary>
        /// Volatile, because Stop writes it on the caller's thread while Download reads it on its
        /// own thread.
        /// </summary>
        private volatile bool m_stopped = false;

        public DownloadFile(string url, string path)
        {
            m_url = url;
            m_path = path;
        }

        public void Start()
        {
            Thread thread = new Thread(Download);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Ends a download under way; no event is raised after it.
        /// </summary>
        public void Stop()
        {
            m_stopped = true;
            if (m_request != null)
            {
                m_request.Abort();
            }
        }

        private void Download()
        {
            try
            {
                // Without OverrideFile, FileMode.CreateNew makes the FileStream below throw when a
                // file already exists at the path, which ends in ExceptionHandle.
                m_request = (HttpWebRequest)WebRequest.Create(m_url);
                using (WebResponse response = m_request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(m_path, OverrideFile ? FileMode.Create : FileMode.CreateNew))
                {
                    // One args object is reused for every block; ReadCount is overwritten on each
                    // pass, so a handler sees only the current block's count.
                    DownLoadEventArgs e = new DownLoadEventArgs();
                    e.DownFileInfo = new DownFileInfo();
                    // ContentLength is -1 when the server sends no length, and TotalSize is then
                    // -1.
                    e.DownFileInfo.TotalSize = (int)response.ContentLength;
                    byte[] buffer = new byte[8192];
                    // The flag is checked before each read, so a Stop between blocks ends the
                    // loop; a read already blocked when Stop runs ends through the abort.
                    while (!m_stopped && (e.ReadCount = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, e.ReadCount);
                        if (DataReceived != null)
                        {
                            DataReceived(this, e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception raised by Stop's Abort lands here with the flag already set, so it
                // is neither logged nor reported.
                if (!m_stopped)
                {
                    TraceMiddleware.Error("Fail to download " + m_url, e);
                    if (ExceptionHandle != null)
                    {
                        ExceptionHandle(this, EventArgs.Empty);
                    }
                }
                // Returning here skips Finished, so a single run raises at most one of
                // ExceptionHandle and Finished.
                return;
            }
            if (!m_stopped && Finished != null)
            {
                Finished(this, EventArgs.Empty);
            }
        }
    }
}
