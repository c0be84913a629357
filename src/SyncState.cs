    /// <summary>
    /// The saved state of a folder: ew is the local ticks of the last pass, ev the remote revision.
    /// </summary>
    internal struct SyncState
    {
        public SyncState(long ticks, int revision)
        {
            this.ew = ticks;
            this.ev = revision;
        }

        public long ew;

        public int ev;
    }
