/*
 * Brings a repository folder up to date from a downloaded manifest. Update first empties the root
 * folder and downloads the manifest named in the repository description. It then checks that the
 * manifest matches the repository's product, access and version range, and downloads every listed
 * file. Last, it runs the commands in order with the root as working directory. A failed check or
 * download stops the sequence before any command runs, and a failed command stops the commands
 * after it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

public sealed class Updater
{
    private Manifest manifest;
    private RepositoryInfo repository;
    private string manifestPath;
    private DownloadManager downloader;

    public Updater(RepositoryInfo repository)
    {
        this.repository = repository;
        this.downloader = new DownloadManager();
    }

    private void DownloadManifest()
    {
        // The local name is the last segment of the description with any query or fragment
        // removed; a description ending in m.xml?x=1 gives m.xml.
        string fileName = Path.GetFileName(this.repository.Description.Split('?', '#')[0]);
        this.manifestPath = Path.Combine(this.repository.RootPath, fileName);
        // The old copy is deleted first, so a failed download cannot leave a stale manifest to be
        // read below.
        if (File.Exists(this.manifestPath))
        {
            File.Delete(this.manifestPath);
        }
        try
        {
            this.downloader.DownloadToFolder(this.repository.Description, this.repository.RootPath);
        }
        catch
        {
            this.manifest = null;
        }
        if (File.Exists(this.manifestPath))
        {
            this.manifest = ManifestReader.ReadFile(this.manifestPath);
        }
    }

    private bool IsApplicable()
    {
        if (this.manifest == null)
        {
            return false;
        }
        // Rejects a manifest whose ProductName differs from ServerUrl, and an admin-only manifest
        // for a repository that is not local.
        if (this.repository.ServerUrl != this.manifest.ProductName)
        {
            return false;
        }
        if (this.manifest.NeedsAdmin && !this.repository.IsLocal)
        {
            return false;
        }
        // The accepted range includes MinVersion and excludes MaxVersion: with Min 1.0 and Max
        // 2.0, version 1.5 passes and 2.0 fails.
        if (this.repository.ProtocolVersion >= this.manifest.MaxVersion)
        {
            return false;
        }
        if (this.repository.ProtocolVersion < this.manifest.MinVersion)
        {
            return false;
        }
        // A writable repository accepts only incremental manifests; a read-only one accepts both
        // kinds.
        if (!this.repository.IsReadOnly && !this.manifest.IsIncremental)
        {
            return false;
        }
        return true;
    }

    private bool DownloadFiles()
    {
        foreach (ManifestFile file in this.manifest.Files)
        {
            try
            {
                // The first failing download ends the loop with false.
                this.downloader.DownloadToFolder(file.Path, this.repository.RootPath);
            }
            catch
            {
                return false;
            }
        }
        return true;
    }

    private bool RunCommands()
    {
        // Sets the working directory for the whole process, so relative paths in command arguments
        // resolve against the repository root.
        Environment.CurrentDirectory = this.repository.RootPath;
        foreach (ManifestCommand command in this.manifest.Commands)
        {
            if (!this.RunCommand(command))
            {
                return false;
            }
        }
        return true;
    }

    private string ExpandPath(string path)
    {
        return path; 
    }

    private bool RunCommand(ManifestCommand command)
    {
        try
        {
            if (command.Action == StringTable.Lookup(1269179511))
            {
                File.Copy(this.ExpandPath((string) command.Arguments[StringTable.Lookup(1269179490)]), this.ExpandPath((string) command.Arguments[StringTable.Lookup(1269179497)]));
            }
            else if (command.Action == StringTable.Lookup(1269179414))
            {
                File.Move(this.ExpandPath((string) command.Arguments[StringTable.Lookup(1269179490)]), this.ExpandPath((string) command.Arguments[StringTable.Lookup(1269179497)]));
            }
            else if (command.Action == StringTable.Lookup(1269179421))
            {
                File.Delete(this.ExpandPath((string) command.Arguments[StringTable.Lookup(1269179406)]));
            }
            else if (command.Action == StringTable.Lookup(1269179445))
            {
                Directory.CreateDirectory(this.ExpandPath((string) command.Arguments[StringTable.Lookup(1269178433)]));
            }
            else if (command.Action == StringTable.Lookup(1269179425))
            {
                // The delete is recursive only when the argument equals the table's true string; a
                // missing argument gives a non-recursive delete.
                Directory.Delete(this.ExpandPath((string) command.Arguments[StringTable.Lookup(1269178433)]), ((string) command.Arguments[StringTable.Lookup(1269179437)]) == StringTable.Lookup(1269179647));
            }
            else if (command.Action == StringTable.Lookup(1269180381))
            {
                Process.Start(this.ExpandPath((string) command.Arguments[StringTable.Lookup(1269179406)]), (string) command.Arguments[StringTable.Lookup(1269180363)]);
            }
            else if ((command.Action != StringTable.Lookup(1269180404)) && (command.Action != StringTable.Lookup(1269180385)))
            {
                // Two action names were excluded above and do nothing. Of the rest, one ends the
                // process at once with exit code 0 and one shows a message box. Unknown actions
                // are ignored and count as success.
                if (command.Action == StringTable.Lookup(1269180307))
                {
                    Environment.Exit(0);
                }
                else if (command.Action == StringTable.Lookup(1269180319))
                {
                    MessageBox.Show((string) command.Arguments[StringTable.Lookup(1269180297)]);
                }
            }
        }
        catch (Exception exception)
        {
            // Any failure is written to the console and returned as false, which stops RunCommands
            // at this command.
            Console.WriteLine(StringTable.Lookup(1269180343) + exception.ToString());
            return false;
        }
        return true;
    }

    private void ClearFolder()
    {
        // Deletes everything under the root, including subfolders, before the manifest is fetched.
        string[] files = Directory.GetFiles(this.repository.RootPath);
        foreach (string file in files)
        {
            File.Delete(file);
        }
        string[] directories = Directory.GetDirectories(this.repository.RootPath);
        foreach (string directory in directories)
        {
            Directory.Delete(directory, true);
        }
    }

    public void Update()
    {
        this.ClearFolder();
        this.DownloadManifest();
        if (this.IsApplicable() && this.DownloadFiles())
        {
            this.RunCommands();
        }
    }

    public Manifest GetManifest()
    {
        return this.manifest;
    }
}
