    /*
     * Opens the web response for one download and works out how much of a same-named local file
     * can be kept. Download first asks for the content length with a separate request, then opens
     * the real response and rejects a not-found HTTP answer. It then either deletes the local file
     * or reissues the request with a byte range starting at the local file's size. The caller
     * reads GetResponseStream and appends it, starting from GetDownloadedLength. Every public
     * member except IsDisposed, Close and Dispose throws ObjectDisposedException after disposal.
     */
    using System;
    using System.IO;
    using System.Globalization;
    using System.Net;

    internal sealed class FileDownloader : IDisposable
    {
        public FileDownloader()
        {
            this.proxy = WebProxy.GetDefaultProxy();
        }

        private void EnsureNotDisposed()
        {
            if (this.IsDisposed())
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Cleanup runs only once, and later calls just set the flag again. Stream.Null is skipped
        /// because it is the shared placeholder returned for an already complete file, not a stream
        /// this object opened.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.responseStream != null && this.responseStream != Stream.Null)
                    {
                        this.responseStream.Close();
                    }
                    if (this.response != null)
                    {
                        this.response.Close();
                    }
                }
            }
            this.disposed = true;
        }

        /// <summary>
        /// Makes and closes a full request of its own, so Download costs an extra round trip;
        /// ContentLength is -1 when the server sends none.
        /// </summary>
        private long GetContentLength(Uri uri)
        {
            using (WebResponse webResponse = this.CreateRequest(uri).GetResponse())
            {
                return webResponse.ContentLength;
            }
        }

        private WebRequest CreateRequest(Uri uri)
        {
            WebRequest request = WebRequest.Create(uri);
            if (request is HttpWebRequest)
            {
                request.Credentials = this.GetCredentials();
            }
            request.Proxy = this.GetProxy();
            return request;
        }

        /// <summary>
        /// Only exact HttpWebResponse objects are checked. A failure is reported as an
        /// ArgumentException whose text is the not-found resource formatted with the URI.
        /// </summary>
        private static void ValidateResponse(WebResponse response, Uri uri)
        {
            if (response.GetType() == typeof(HttpWebResponse))
            {
                HttpWebResponse httpWebResponse = response as HttpWebResponse;
                if (httpWebResponse.ContentType.IndexOf(StringTable.Lookup(1269182246)) > 0 || httpWebResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new ArgumentException(string.Format(CultureInfo.CurrentUICulture, ResourceStrings.GetNotFoundMessage(), new object[]
                    {
                        uri
                    }));
                }
            }
        }

        public ICredentials GetCredentials()
        {
            this.EnsureNotDisposed();
            return this.credentials;
        }

        public void SetCredentials(ICredentials value)
        {
            this.EnsureNotDisposed();
            this.credentials = value;
        }

        public bool IsDisposed()
        {
            lock (this)
            {
                return this.disposed;
            }
        }

        /// <summary>
        /// Returns Stream.Null when the kept part already equals the total length, so a complete
        /// file reads as empty. Otherwise the response stream is opened once and reused.
        /// </summary>
        public Stream GetResponseStream()
        {
            this.EnsureNotDisposed();
            if (this.downloadedLength == this.totalLength)
            {
                return Stream.Null;
            }
            if (this.responseStream == null)
            {
                this.responseStream = this.response.GetResponseStream();
            }
            return this.responseStream;
        }

        public bool HasKnownLength()
        {
            this.EnsureNotDisposed();
            return this.totalLength > -1L;
        }

        public long GetTotalLength()
        {
            this.EnsureNotDisposed();
            return this.totalLength;
        }

        public IWebProxy GetProxy()
        {
            this.EnsureNotDisposed();
            return this.proxy;
        }

        public void SetProxy(IWebProxy value)
        {
            this.EnsureNotDisposed();
            this.proxy = value;
        }

        public WebResponse GetResponse()
        {
            this.EnsureNotDisposed();
            return this.response;
        }

        public long GetDownloadedLength()
        {
            this.EnsureNotDisposed();
            return this.downloadedLength;
        }

        public void Close()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            this.Close();
        }

        public void Download(Uri uri, string folder)
        {
            this.EnsureNotDisposed();
            long length = this.GetContentLength(uri);
            this.totalLength = length;
            WebRequest webRequest = this.CreateRequest(uri);
            this.response = webRequest.GetResponse();
            FileDownloader.ValidateResponse(this.response, uri);
            string fileName = Path.GetFileName(this.response.ResponseUri.LocalPath);
            string path = Path.Combine(folder, fileName);
            // Without a known length there is nothing to compare against, so an existing copy is
            // discarded and the whole response is read.
            if (!this.HasKnownLength() && File.Exists(path))
            {
                File.Delete(path);
            }
            if (this.HasKnownLength() && File.Exists(path))
            {
                // A non-HTTP response cannot be resumed by byte range here, so the existing file
                // is deleted and the first response is read from the start.
                if (!(this.GetResponse() is HttpWebResponse))
                {
                    File.Delete(path);
                    return;
                }
                // From here downloadedLength is the number of bytes to keep. It stays as set when
                // it equals the server's length, which makes the response stream empty.
                this.downloadedLength = new FileInfo(path).Length;
                // A local file longer than the server's copy is stale. It is dropped, and the
                // first response is read from the start, counting from zero.
                if (this.downloadedLength > length)
                {
                    this.downloadedLength = 0L;
                    File.Delete(path);
                    return;
                }
                if (this.downloadedLength < length)
                {
                    // The first response is closed before a ranged request for every byte from the
                    // local size onward; for example, a 300-byte local copy of a 1000-byte file
                    // asks for bytes 300 to the end.
                    this.response.Close();
                    webRequest = this.CreateRequest(uri);
                    ((HttpWebRequest)webRequest).AddRange(this.downloadedLength);
                    this.response = webRequest.GetResponse();
                    // Any status other than 206 Partial Content is taken as the whole file, so the
                    // local copy is removed and counting restarts at 0.
                    if (((HttpWebResponse)this.GetResponse()).StatusCode != HttpStatusCode.PartialContent)
                    {
                        File.Delete(path);
                        this.downloadedLength = 0L;
                    }
                }
            }
        }

        private ICredentials credentials;

        private bool disposed;

        private long totalLength;

        private IWebProxy proxy;

        private WebResponse response;

        private long downloadedLength;

        private Stream responseStream;
    }
