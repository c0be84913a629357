    /// <summary>
    /// The saved state of a folder: LastSyncTicks is the local ticks of the last pass, Revision
    /// the remote revision.
    /// </summary>
    internal struct SyncState
    {
        public SyncState(long ticks, int revision)
        {
            this.LastSyncTicks = ticks;
            this.Revision = revision;
        }

        public long LastSyncTicks;

        public int Revision;
    }
