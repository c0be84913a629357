/*
 * Implements the sync remote, shared with SyncClient, on a plain directory tree. Files are stored
 * under rootPath by their relative names. Every write through UploadFile or PushFile raises an
 * integer revision kept in a small binary file, and a lock file marks the store as in use.
 * FetchUpdates walks the tree recursively and reports files created after a given tick count,
 * skipping the revision and lock files. WriteManifest saves such a list as XML, together with the
 * since value and the current revision.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

public sealed class LocalStore : ISyncRemote
{
    private string revisionFile;
    private string lockFile;
    private string rootPath;

    public LocalStore(string path)
    {
        rootPath = path;
        this.revisionFile = Path.Combine(path, StringTable.Lookup(1269179859));
        this.lockFile = Path.Combine(path, StringTable.Lookup(1269179871));
    }

    /// <summary>
    /// Writes one root element carrying since and the current revision, then one child per entry
    /// with its name and LastModified ticks. The finally block closes the writer even when a write
    /// throws.
    /// </summary>
    public void WriteManifest(FileEntry[] entries, string fileName, long since)
    {
        XmlTextWriter writer = new XmlTextWriter(fileName, Encoding.UTF8);
        try
        {
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 3;
            writer.IndentChar = ' ';
            writer.WriteStartDocument();
            writer.WriteStartElement(StringTable.Lookup(1269178529));
            writer.WriteStartAttribute(StringTable.Lookup(1269179848), null);
            writer.WriteString(since.ToString());
            writer.WriteEndAttribute();
            writer.WriteStartAttribute(StringTable.Lookup(1269179901), null);
            writer.WriteString(this.GetRevision().ToString());
            writer.WriteEndAttribute();
            foreach (FileEntry entry in entries)
            {
                writer.WriteStartElement(StringTable.Lookup(1269178453));
                writer.WriteStartAttribute(StringTable.Lookup(1269178433), null);
                writer.WriteString(entry.Name);
                writer.WriteEndAttribute();
                writer.WriteStartAttribute(StringTable.Lookup(1269178444), null);
                writer.WriteString(entry.LastModified.ToString());
                writer.WriteEndAttribute();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
        finally
        {
            writer.Close();
        }
    }

    public FileEntry[] FetchUpdates(long since)
    {
        ArrayList list = new ArrayList();
        this.CollectFolder(rootPath, since, list);
        FileEntry[] entryArray = new FileEntry[list.Count];
        list.CopyTo(entryArray);
        return entryArray;
    }

    private void CollectFolder(string folder, long since, ArrayList list)
    {
        this.CollectFiles(folder, since, list);
        foreach (string subFolder in Directory.GetDirectories(folder))
        {
            this.CollectFolder(subFolder, since, list);
        }
    }

    private void CollectFiles(string folder, long since, ArrayList list)
    {
        foreach (string file in Directory.GetFiles(folder))
        {
            // Filters on creation time, not write time, because SetFileTimes stamps creation time
            // with the moment a file arrived and keeps the source's write time. A file copied in
            // after since is therefore reported even when its content is older.
            if (((file != this.revisionFile) && (file != this.lockFile)) && (File.GetCreationTimeUtc(file).Ticks > since))
            {
                FileEntry entry = default(FileEntry);
                // Removes rootPath and leaves a name that starts with a backslash, such as
                // \docs\a.txt. Callers trim that backslash before Path.Combine, because a rooted
                // second argument would make Combine drop rootPath.
                entry.Name = file.Replace(rootPath, string.Empty);
                entry.LastModified = File.GetLastWriteTimeUtc(file).Ticks;
                list.Add(entry);
            }
        }
    }

    public long GetFileModifiedTime(string name)
    {
        // Returns 0 instead of throwing when the file is absent, so 0 means missing.
        string path = Path.Combine(rootPath, name.Trim(new char[] {'\\'}));
        if (File.Exists(path))
        {
            return File.GetLastWriteTimeUtc(path).Ticks;
        }
        return 0L;
    }

    /// <summary>
    /// A missing or unopenable revision file counts as revision 0. Otherwise the revision is the
    /// file's first four bytes, read as an Int32.
    /// </summary>
    public int GetRevision()
    {
        FileStream input;
        try
        {
            input = File.OpenRead(revisionFile);
        }
        catch
        {
            return 0;
        }
        BinaryReader reader = new BinaryReader(input);
        int revision;
        try
        {
            revision = reader.ReadInt32();
        }
        finally
        {
            reader.Close();
        }
        return revision;
    }

    /// <summary>
    /// Reads the revision, adds one and overwrites the file. It returns 0 when the file cannot be
    /// created, so UploadFile and PushFile report failure even though the data file was already
    /// written.
    /// </summary>
    private int IncrementRevision()
    {
        FileStream output;
        int revisionNumber = this.GetRevision();
        revisionNumber++;
        try
        {
            output = File.Open(revisionFile, FileMode.Create);
        }
        catch
        {
            return 0;
        }
        BinaryWriter writer = new BinaryWriter(output);
        writer.Write(revisionNumber);
        writer.Close();
        return revisionNumber;
    }

    /// <summary>
    /// Returns false while the lock file exists; otherwise it creates an empty lock file and
    /// returns true. ReleaseLock deletes that file again.
    /// </summary>
    public bool AcquireLock()
    {
        if (File.Exists(lockFile))
        {
            return false;
        }
        File.Create(lockFile).Close();
        return true;
    }

    public bool ReleaseLock()
    {
        try
        { 
            File.Delete(lockFile);
        }
        catch
        {
            return false;
        }
        return true;
    }

    private void SetFileTimes(string path, DateTime lastWriteTime)
    {
        // Creation time becomes the current time, which CollectFiles reads as the arrival time,
        // while write time keeps the source's value.
        File.SetCreationTime(path, DateTime.Now);
        File.SetLastWriteTime(path, lastWriteTime);
    }

    public bool UploadFile(string source, string folder)
    {
        string path = Path.Combine(Path.Combine(rootPath, folder.Trim(new char[] {'\\'})), Path.GetFileName(source));
        DateTime lastWriteTime = File.GetLastWriteTime(source);
        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }
        File.Copy(source, path, true);
        this.SetFileTimes(path, lastWriteTime);
        return this.IncrementRevision() > 0;
    }

    public bool CopyFile(string name, string destination)
    {
        string path = Path.Combine(rootPath, name.Trim(new char[] {'\\'}));
        string destinationPath = Path.Combine(destination, name.Trim(new char[] {'\\'}));
        if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
        }
        File.Copy(path, destinationPath, true);
        return true;
    }

    public bool PushFile(FileEntry entry)
    {
        string path = Path.Combine(rootPath, entry.Name.Trim(new char[] {'\\'}));
        // LastModified holds UTC ticks (see GetFile). The unspecified-kind DateTime is treated as
        // UTC by ToLocalTime, which suits the local-time setters in SetFileTimes.
        DateTime time = new DateTime(entry.LastModified);
        if (!Directory.Exists(Path.GetDirectoryName(path)))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }
        BinaryWriter writer = new BinaryWriter(File.Create(path));
        try
        {
            writer.Write(entry.Data);
        }
        finally
        {
            writer.Close();
        }
        this.SetFileTimes(path, time.ToLocalTime());
        return this.IncrementRevision() > 0;
    }

    public FileEntry GetFile(string name)
    {
        FileEntry entry = new FileEntry();
        string path = Path.Combine(rootPath, name.Trim(new char[] {'\\'}));
        entry.Name = name;
        entry.LastModified = File.GetLastWriteTimeUtc(path).Ticks;
        entry.Data = File.ReadAllBytes(path);
        return entry;
    }
}
