    /*
     * Downloads one URL into a local folder, resuming an earlier partial file when the server
     * allows it. DownloadUriToFolder passes the proxy and credentials to a FileDownloader, which
     * decides how much of an existing file to keep and which response to read. This class then
     * appends that response to the file in 1 KB chunks and raises the completed handlers.
     * Completion and status-message handlers are kept as combined delegates, added and removed
     * under a lock on the instance.
     */
    using System;
    using System.IO;
    using System.Net;
    using System.Runtime.CompilerServices;

    public sealed class DownloadManager
    {
        /// <summary>
        /// Starts with the system's default proxy, which SetProxy can replace before a download.
        /// </summary>
        public DownloadManager()
        {
            this.proxy = WebProxy.GetDefaultProxy();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddCompleted(SyncEventHandler handler)
        {
            this.completedHandler = (SyncEventHandler)Delegate.Combine(this.completedHandler, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveCompleted(SyncEventHandler handler)
        {
            this.completedHandler = (SyncEventHandler)Delegate.Remove(this.completedHandler, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddMessage(SyncStatusHandler handler)
        {
            this.messageHandler = (SyncStatusHandler)Delegate.Combine(this.messageHandler, handler);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveMessage(SyncStatusHandler handler)
        {
            this.messageHandler = (SyncStatusHandler)Delegate.Remove(this.messageHandler, handler);
        }

        /// <summary>
        /// Raised after every download that returns normally, cancelled or not; an exception thrown
        /// during the download skips it.
        /// </summary>
        private void OnCompleted()
        {
            if (this.completedHandler != null)
            {
                this.completedHandler(this, new SyncEventArgs());
            }
        }

        private void OnMessage(string message)
        {
            if (this.messageHandler != null)
            {
                this.messageHandler(this, new SyncStatusEventArgs(message));
            }
        }

        /// <summary>
        /// Opens, appends and closes the file for each chunk, so data lands after whatever part of
        /// the file the downloader chose to keep.
        /// </summary>
        private static void AppendToFile(byte[] buffer, int count, string path)
        {
            using (FileStream fileStream = File.Open(path, FileMode.Append, FileAccess.Write))
            {
                fileStream.Write(buffer, 0, count);
            }
        }

        public ICredentials GetCredentials()
        {
            return this.credentials;
        }

        public void SetCredentials(ICredentials value)
        {
            this.credentials = value;
        }

        public string GetDownloadedPath()
        {
            return this.downloadedPath;
        }

        public IWebProxy GetProxy()
        {
            return this.proxy;
        }

        public void SetProxy(IWebProxy value)
        {
            this.proxy = value;
        }

        public void Download(string url)
        {
            // Null and empty URLs both raise ArgumentNullException; a malformed URL is left to the
            // Uri constructor to reject.
            if (url == null || url.Length == 0)
            {
                throw new ArgumentNullException(StringTable.Lookup(1269182166));
            }
            // An empty folder makes Path.Combine return the bare file name, which GetFullPath then
            // resolves against the current directory.
            this.DownloadUriToFolder(new Uri(url), string.Empty);
        }

        public void DownloadToFolder(string url, string folder)
        {
            if (url == null || url.Length == 0)
            {
                throw new ArgumentNullException(StringTable.Lookup(1269182166));
            }
            if (folder == null || folder.Length == 0)
            {
                throw new ArgumentNullException(StringTable.Lookup(1269182172));
            }
            this.DownloadUriToFolder(new Uri(url), folder);
        }

        public void DownloadUri(Uri uri)
        {
            this.DownloadUriToFolder(uri, string.Empty);
        }

        /// <summary>
        /// Unlike the string overloads, this one rejects only a null folder; an empty one means the
        /// current directory.
        /// </summary>
        public void DownloadUriToFolder(Uri uri, string folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(1269182172));
            }
            this.cancelled = false;
            byte[] buffer = null;
            using (FileDownloader downloader = new FileDownloader())
            {
                downloader.SetProxy(this.GetProxy());
                downloader.SetCredentials(this.GetCredentials());
                // Download may delete an existing file or switch to a ranged request, so it must
                // finish before the file name and starting length are read.
                downloader.Download(uri, folder);
                string fileName = Path.GetFileName(downloader.GetResponse().ResponseUri.LocalPath);
                this.downloadedPath = Path.GetFullPath(Path.Combine(folder, fileName));
                // Creates an empty file when none exists, including when the downloader just
                // deleted a stale copy, so the appends below always have a target.
                if (!File.Exists(this.downloadedPath))
                {
                    File.Create(this.downloadedPath).Close();
                }
                buffer = new byte[1024];
                int read;
                // The starting length is the size of the kept part: 0 for a fresh download, or the
                // local file size for a resumed one.
                long position = downloader.GetDownloadedLength();
                // When the kept part already equals the server's length, GetResponseStream returns
                // Stream.Null, the first read yields 0 and nothing is appended.
                while ((read = downloader.GetResponseStream().Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (this.cancelled)
                    {
                        // Closing here does no harm to the using block, whose later Dispose finds
                        // the disposed flag set and does nothing more.
                        downloader.Close();
                        this.OnMessage(ResourceStrings.GetCancelledMessage());
                        break;
                    }
                    position += read;
                    DownloadManager.AppendToFile(buffer, read, this.downloadedPath);
                }
            }
            this.OnCompleted();
        }

        private SyncEventHandler completedHandler;

        private SyncStatusHandler messageHandler;

        private bool cancelled;

        private ICredentials credentials;

        private string downloadedPath;

        private IWebProxy proxy;
    }
