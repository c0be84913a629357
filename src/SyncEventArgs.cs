    /*
     * Event data passed to DownloadManager's completed handlers.
     */
    using System;

    public sealed class SyncEventArgs : EventArgs
    {
        public SyncEventArgs()
        {
        }

        public object[] results;
    }
