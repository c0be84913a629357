public interface ISyncRemote
{
    FileEntry[] FetchUpdates(long since);

    int GetRevision();

    bool AcquireLock();

    bool Lock();

    bool MoveFile(string source, string folder);

    bool CopyFile(string name, string destination);
}
