    /*
     * Synchronises a local folder tree both ways with a remote store reached through ISyncRemote.
     * A run loads the last sync time and revision from a state file in the folder and collects
     * local files changed since then. It takes the remote lock, then pushes, pulls or does both
     * depending on how the remote revision compares with the stored one. Pulled files are recorded
     * so the push in the same run skips them, and handled files lose their archive attribute. The
     * state file is rewritten with the current time and the remote's revision before the lock is
     * released.
     */
    using System;
    using System.IO;
    using System.Xml;
    using System.Collections;

    public sealed class FolderSynchronizer
    {
        /// <summary>
        /// The state file and the excluded file both live inside the synchronised folder and are
        /// skipped whenever the tree is walked.
        /// </summary>
        public FolderSynchronizer(string folder, ISyncRemote remote)
        {
            this.remote = remote;
            this.rootFolder = folder;
            this.stateFilePath = Path.Combine(folder, StringTable.Lookup(1269178507));
            this.excludedFilePath = Path.Combine(folder, StringTable.Lookup(1269178551));
        }

        private SyncState LoadState()
        {
            FileStream fileStream;
            SyncState result = new SyncState(0L, 0);
            try
            {
                fileStream = File.OpenRead(this.stateFilePath);
            }
            catch
            {
                // A state file that cannot be opened yields ticks 0 and revision 0, so every
                // existing file counts as changed since the last sync.
                return result;
            }
            BinaryReader binaryReader = new BinaryReader(fileStream);
            try
            {
                // The read order, a 64-bit tick count then a 32-bit revision, must match the order
                // SaveState writes.
                result.LastSyncTicks = binaryReader.ReadInt64();
                result.Revision = binaryReader.ReadInt32();
            }
            finally
            {
                binaryReader.Close();
            }
            return result;
        }

        public void SaveState(int revision)
        {
            FileStream fileStream;
            // These are local wall-clock ticks taken at the start of saving, and local write times
            // are compared against this value on the next run.
            long ticks = DateTime.Now.Ticks;
            try
            {
                fileStream = File.Open(this.stateFilePath, FileMode.Create);
            }
            catch
            {
                return;
            }
            BinaryWriter binaryWriter = new BinaryWriter(fileStream);
            binaryWriter.Write(ticks);
            binaryWriter.Write(revision);
            binaryWriter.Close();
        }

        private void ListFiles()
        {
            ArrayList list = new ArrayList();
            this.ListFilesRecursive(this.rootFolder, list);
        }

        private void ListFilesRecursive(string folder, ArrayList list)
        {
            string[] files = Directory.GetFiles(folder);
            for (int i = 0; i < files.Length; i++)
            {
                string path = files[i];
                if (path != this.stateFilePath && path != this.excludedFilePath)
                {
                    // Turns each full path into a root-relative name by removing the root folder
                    // text and trimming backslashes; for example, root C:\Share and file
                    // C:\Share\a\b.txt give a\b.txt.
                    list.Add(path.Replace(this.rootFolder, string.Empty).Trim(new char[]
                    {
                        '\\'
                    }));
                }
            }
            string[] directories = Directory.GetDirectories(folder);
            for (int i = 0; i < directories.Length; i++)
            {
                string subFolder = directories[i];
                this.ListFilesRecursive(subFolder, list);
            }
        }

        public bool HasPendingFiles()
        {
            return this.changedFiles.Length > 0;
        }

        /// <summary>
        /// Reads a flat list from an XML file. After the first element with the list name, every
        /// element with the entry name adds one FileEntry, whose name and modification ticks come
        /// from attributes. A missing attribute leaves the default, null or 0.
        /// </summary>
        private FileEntry[] ReadEntries(string path)
        {
            ArrayList list = new ArrayList();
            XmlTextReader xmlTextReader = new XmlTextReader(path);
            xmlTextReader.XmlResolver = null;
            while (xmlTextReader.Read())
            {
                xmlTextReader.MoveToContent();
                if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == StringTable.Lookup(1269178529))
                {
                    while (xmlTextReader.Read())
                    {
                        xmlTextReader.MoveToContent();
                        if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == StringTable.Lookup(1269178453))
                        {
                            FileEntry entry = default(FileEntry);
                            if (xmlTextReader.MoveToAttribute(StringTable.Lookup(1269178433)))
                            {
                                entry.Name = xmlTextReader.Value;
                            }
                            if (xmlTextReader.MoveToAttribute(StringTable.Lookup(1269178444)))
                            {
                                entry.LastModified = Convert.ToInt64(xmlTextReader.Value);
                            }
                            list.Add(entry);
                        }
                    }
                }
            }
            xmlTextReader.Close();
            FileEntry[] entries = new FileEntry[list.Count];
            list.CopyTo(entries);
            return entries;
        }

        private bool DownloadEntry(FileEntry entry)
        {
            // A remote name may start with a backslash, and trimming it keeps Path.Combine from
            // treating the name as rooted and dropping the folder.
            string path = Path.Combine(this.rootFolder, entry.Name.Trim(new char[]
            {
                '\\'
            }));
            // Names that resolve outside the folder, such as ones with .. segments, are refused
            // before anything is written.
            if (!this.IsInsideRoot(path))
            {
                return false;
            }
            this.remote.CopyFile(entry.Name, this.rootFolder);
            // The file takes the remote modification time, read as UTC ticks, and loses its
            // archive flag. A later scan then does not count it as a local edit, as long as that
            // time is earlier than the saved sync time.
            File.SetLastWriteTimeUtc(path, new DateTime(entry.LastModified));
            FileAttributes attributes = File.GetAttributes(path);
            attributes &= ~FileAttributes.Archive;
            File.SetAttributes(path, attributes);
            return true;
        }

        private bool ApplyRemoteChanges()
        {
            bool result = true;
            FileEntry[] entries = this.remote.FetchUpdates(new DateTime(this.state.LastSyncTicks).ToUniversalTime().Ticks);
            Console.Out.WriteLine(StringTable.Lookup(1269178471));
            for (int i = 0; i < entries.Length; i++)
            {
                FileEntry entry = entries[i];
                string path = Path.Combine(this.rootFolder, entry.Name.Trim(new char[]
                {
                    '\\'
                }));
                if (!this.IsInsideRoot(path))
                {
                    continue;
                }
                // File.GetLastWriteTime does not fail for a missing file, so the Exists check is
                // what gives files new on the remote a local time of 0.
                DateTime lastWriteTime = File.GetLastWriteTime(path);
                long localTicks = 0L;
                if (File.Exists(path))
                {
                    localTicks = lastWriteTime.Ticks;
                }
                // A file edited locally since the last sync is a conflict, and the newer side
                // wins, comparing the remote time in local ticks with the local write time. For
                // example, with the last sync at T and a local write at T+5, a remote time of T+9
                // downloads the remote copy. A remote time of T+3 keeps the local file, which the
                // push then uploads.
                bool changedLocally = localTicks > this.state.LastSyncTicks;
                if (changedLocally)
                {
                    Console.Out.WriteLine(StringTable.Lookup(1269178369) + entry.Name);
                    if (new DateTime(entry.LastModified).ToLocalTime().Ticks > localTicks)
                    {
                        Console.Out.WriteLine(StringTable.Lookup(1269178430));
                        this.DownloadEntry(entry);
                        // Recording the name stops PushLocalChanges from uploading the file just
                        // replaced; Hashtable.Add throws if the same name is added twice.
                        this.downloadedFiles.Add(entry.Name, 0);
                        this.ClearArchiveFlag(path);
                    }
                    else
                    {
                        Console.Out.WriteLine(StringTable.Lookup(1269179378));
                    }
                }
                else
                {
                    Console.Out.WriteLine(StringTable.Lookup(1269179273) + entry.Name);
                    this.DownloadEntry(entry);
                    this.ClearArchiveFlag(path);
                }
            }
            Console.Out.WriteLine(result ? StringTable.Lookup(1269179219) : StringTable.Lookup(1269179326));
            return result;
        }

        /// <summary>
        /// Compares full paths case-insensitively against the root with exactly one trailing
        /// separator. So root C:\Share accepts C:\Share\x but not C:\ShareOther\x, and an empty
        /// root stands for the current directory.
        /// </summary>
        private bool IsInsideRoot(string path)
        {
            string root = Path.GetFullPath(this.rootFolder.Length == 0 ? "." : this.rootFolder).TrimEnd(new char[]
            {
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar
            }) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void ClearArchiveFlag(string path)
        {
            FileAttributes attributes = File.GetAttributes(path);
            attributes &= ~FileAttributes.Archive;
            File.SetAttributes(path, attributes);
        }

        private bool PushLocalChanges()
        {
            bool result = true;
            Console.Out.WriteLine(StringTable.Lookup(1269179204));
            for (int i = 0; i < this.changedFiles.Length; i++)
            {
                string path = this.changedFiles[i];
                string key = path.Replace(this.rootFolder, string.Empty);
                if (!this.downloadedFiles.ContainsKey(key))
                {
                    Console.Out.WriteLine(StringTable.Lookup(1269179233) + path);
                    // Each file goes to the remote folder named by the directory part of its
                    // relative path, so a\b.txt goes to a and a top-level file goes to an empty
                    // folder name.
                    this.remote.UploadFile(path, Path.GetDirectoryName(key.Trim(new char[]
                    {
                        '\\'
                    })));
                    this.ClearArchiveFlag(path);
                }
            }
            Console.Out.WriteLine(result ? StringTable.Lookup(1269179141) : StringTable.Lookup(1269179152));
            this.downloadedFiles.Clear();
            return result;
        }

        private void CollectChangedFiles()
        {
            ArrayList list = new ArrayList();
            this.CollectChangedFilesRecursive(this.rootFolder, list);
            this.changedFiles = new string[list.Count];
            list.CopyTo(this.changedFiles);
        }

        private void CollectChangedFilesRecursive(string folder, ArrayList list)
        {
            this.CollectChangedFilesIn(folder, list);
            string[] directories = Directory.GetDirectories(folder);
            for (int i = 0; i < directories.Length; i++)
            {
                string subFolder = directories[i];
                this.CollectChangedFilesRecursive(subFolder, list);
            }
        }

        private void CollectChangedFilesIn(string folder, ArrayList list)
        {
            string[] files = Directory.GetFiles(folder);
            for (int i = 0; i < files.Length; i++)
            {
                string path = files[i];
                if (path != this.stateFilePath && path != this.excludedFilePath)
                {
                    FileAttributes attributes = File.GetAttributes(path);
                    long ticks = File.GetLastWriteTime(path).Ticks;
                    // A file counts as changed when its local write time is later than the last
                    // sync. An older file still counts if its archive flag is set, and is first
                    // stamped with the current time.
                    if (ticks > this.state.LastSyncTicks)
                    {
                        list.Add(path);
                    }
                    else if ((attributes & FileAttributes.Archive) > 0)
                    {
                        File.SetLastWriteTime(path, DateTime.Now);
                        list.Add(path);
                    }
                }
            }
        }

        private void Synchronize()
        {
            this.state = this.LoadState();
            this.CollectChangedFiles();
            int revision = this.remote.GetRevision();
            bool hasPendingFiles = this.HasPendingFiles();
            // Revision and pending state are captured before the lock is taken. If the lock is
            // refused, the run ends without saving state, so the same changes are found next time.
            if (!this.remote.AcquireLock())
            {
                Console.Out.WriteLine(StringTable.Lookup(1269179192));
                return;
            }
            // A remote revision of 0 is treated as an empty remote: resetting the ticks to 0 makes
            // the second collection list every file, and all of them are uploaded.
            if (revision == 0)
            {
                Console.Out.WriteLine(StringTable.Lookup(1269179089));
                this.state.LastSyncTicks = 0L;
                this.state.Revision = 0;
                this.CollectChangedFiles();
                this.PushLocalChanges();
            }
            else if (revision == this.state.Revision && hasPendingFiles)
            {
                Console.Out.WriteLine(StringTable.Lookup(1269179133));
                this.PushLocalChanges();
            }
            else if (revision > this.state.Revision && !hasPendingFiles)
            {
                Console.Out.WriteLine(StringTable.Lookup(1269179019));
                this.ApplyRemoteChanges();
            }
            else if (revision > this.state.Revision && hasPendingFiles)
            {
                // Pulling before pushing settles conflicts first and keeps freshly downloaded
                // files out of the upload; this branch runs, for example, with a stored revision
                // of 4, a remote revision of 6 and local edits.
                Console.Out.WriteLine(StringTable.Lookup(1269178963));
                this.ApplyRemoteChanges();
                this.PushLocalChanges();
            }
            else
            {
                // Reached when nothing changed locally at the same revision, or when the stored
                // revision is ahead of the remote; in those cases only diagnostics are printed.
                Console.Out.WriteLine(StringTable.Lookup(1269178999));
                Console.Out.WriteLine(StringTable.Lookup(1269178984) + this.remote.GetRevision());
                Console.Out.WriteLine(StringTable.Lookup(1269178880) + this.state.LastSyncTicks);
            }
            // The revision is read again because the pushes above may have moved it, and saving
            // the new value keeps the next run from pulling this run's own uploads.
            revision = this.remote.GetRevision();
            Console.Out.WriteLine(StringTable.Lookup(1269178933) + revision.ToString());
            this.SaveState(revision);
            this.ListFiles();
            this.remote.ReleaseLock();
        }

        public void Run()
        {
            this.Synchronize();
        }

        private ISyncRemote remote;

        private string rootFolder;

        private SyncState state;

        private string stateFilePath;

        private string excludedFilePath;

        private string[] changedFiles;

        private Hashtable downloadedFiles = new Hashtable();
    }
