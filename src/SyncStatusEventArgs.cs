    /*
     * Carries one status message, such as the cancellation notice, to DownloadManager's message
     * handlers.
     */
    using System;

    public sealed class SyncStatusEventArgs : EventArgs
    {
        internal SyncStatusEventArgs(string message)
        {
            this.message = message;
        }

        public string GetMessage()
        {
            return this.message;
        }

        private string message;
    }
