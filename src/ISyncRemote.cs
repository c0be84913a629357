/// <summary>
/// Operations on the far side of a sync: list updates since a time, read the revision, lock and
/// unlock, and move files in or out.
/// </summary>
public interface ISyncRemote
{
    FileEntry[] FetchUpdates(long since);

    int GetRevision();

    bool AcquireLock();

    bool ReleaseLock();

    bool UploadFile(string source, string folder);

    bool CopyFile(string name, string destination);
}
