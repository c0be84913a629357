/*
 * Implements the sync remote by forwarding each call to a SyncService web service proxy. The
 * constructor gives the proxy a cookie container and calls InitRepository before anything else.
 * Any cookie set by that call is therefore sent with later calls such as Lock and PutFile.
 */
using System;
using System.IO;
using System.Net;
using PELVAVIO.Synchronization;

public sealed class SyncClient : ISyncRemote
{
    private SyncService service;

    public SyncClient(string url, string repository)
    {
        this.service = new SyncService(url);
        this.service.CookieContainer = new CookieContainer();
        this.service.InitRepository(repository);
    }

    public FileEntry[] FetchUpdates(long since)
    {
        return this.service.GetUpdates(since);
    }

    public long GetFileModifiedTime(string name)
    {
        return this.service.GetFileModifiedTime(name);
    }

    public int GetRevision()
    {
        return this.service.GetRevision();
    }

    public bool AcquireLock()
    {
        return this.service.Lock();
    }

    public bool ReleaseLock()
    {
        return this.service.Unlock();
    }

    public bool PushFile(FileEntry entry)
    {
        return this.service.PutFile(entry);
    }

    public FileEntry GetFile(string name)
    {
        return this.service.GetFile(name);
    }

    public bool UploadFile(string source, string folder)
    {
        FileEntry entry = new FileEntry();
        // Builds a relative name such as docs\a.txt with no leading backslash, and sends the whole
        // file from memory through PushFile.
        entry.Name = Path.Combine(folder.Trim(new char[] {'\\'}), Path.GetFileName(source));
        entry.LastModified = File.GetLastWriteTimeUtc(source).Ticks;
        entry.Data = File.ReadAllBytes(source);
        return this.PushFile(entry);
    }

    public bool CopyFile(string name, string destination)
    {
        FileEntry file = this.service.GetFile(name);
        // The copy is written without restoring the file's modified time.
        string path = Path.Combine(destination, name.Trim(new char[] {'\\'}));
        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }
        BinaryWriter writer = new BinaryWriter(File.Create(path));
        try
        {
            writer.Write(file.Data);
        }
        finally
        {
            writer.Close();
        }
        return true;
    }
}
