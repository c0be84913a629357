/// <summary>
/// One file's name, modification time and bytes, as FetchUpdates, PutFile and GetFile pass them.
/// </summary>
public struct FileEntry
{
    public string Name;
    public long LastModified;
    public byte[] Data;
}
