/*
 * Works out the program's folder paths and creates the writable per-user folders. GetFolder builds
 * most paths by adding a table string to the root folder, and some kinds are built on others.
 * EnsureFolders creates five folders in turn and records whether any of them already existed. The
 * default constructor puts the root under the local application data folder, and GetInstance hands
 * out one shared object built on first use. IsFirstRun means something only after EnsureFolders
 * has run.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

public sealed class AppPaths
{
    /// <summary>
    /// Built on the first GetInstance call and reused after that; the constructor that takes a path
    /// never sets it.
    /// </summary>
    private static AppPaths instance;
    private string rootFolder;
    /// <summary>
    /// Starts true and can only turn false, which happens as soon as EnsureFolders finds any of its
    /// folders already there.
    /// </summary>
    private bool firstRun = true;

    public AppPaths()
    {
    this.rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + StringTable.Lookup(1269182057);
    }

    public AppPaths(string path)
    {
         rootFolder = path;
    }

    public static AppPaths GetInstance()
    {
        if (instance == null)
        {
            instance = new AppPaths();
        }
        return instance;
    }

    public bool IsFirstRun()
    {
        return firstRun;
    }

    public void EnsureFolders()
    {
        // Each folder is checked on its own: a missing one is created and an existing one clears
        // firstRun. So a partly built tree, for example one where only the cache folder is
        // missing, already counts as not the first run.
        if (!Directory.Exists(this.GetFolder(FolderKind.UserFolder)))
        {
            Directory.CreateDirectory(this.GetFolder(FolderKind.UserFolder));
        }
        else
        {
            firstRun = false;
        }
        if (!Directory.Exists(this.GetFolder(FolderKind.UserSubFolder)))
        {
            Directory.CreateDirectory(this.GetFolder(FolderKind.UserSubFolder));
        }
        else
        {
            firstRun = false;
        }
        if (!Directory.Exists(this.GetFolder(FolderKind.CacheFolder)))
        {
            Directory.CreateDirectory(this.GetFolder(FolderKind.CacheFolder));
        }
        else
        {
            firstRun = false;
        }
        if (!Directory.Exists(this.GetFolder(FolderKind.SharedFolder)))
        {
            Directory.CreateDirectory(this.GetFolder(FolderKind.SharedFolder));
        }
        else
        {
            firstRun = false;
        }
        if (!Directory.Exists(this.GetFolder(FolderKind.BackupFolder)))
        {
            Directory.CreateDirectory(this.GetFolder(FolderKind.BackupFolder));
        }
        else
        {
            firstRun = false;
        }
    }

    /// <summary>
    /// Kinds resolve recursively: UserSubFolder is built on UserFolder, UserFolder on DataFolder,
    /// and DataFolder is the root itself. Any kind not listed falls through and returns null.
    /// </summary>
    public string GetFolder(FolderKind kind)
    {
        switch (kind)
        {
            case FolderKind.ApplicationFolder:
                return Path.GetDirectoryName(Application.ExecutablePath);
            case FolderKind.SystemFolder:
                return Environment.SystemDirectory;
            case FolderKind.SharedFolder:
                return rootFolder + StringTable.Lookup(1269181983);
            case FolderKind.VariableFolder:
                return Environment.GetEnvironmentVariable(StringTable.Lookup(1269181963));
            case FolderKind.DataFolder:
                return rootFolder;
            case FolderKind.UserFolder:
                return this.GetFolder(FolderKind.DataFolder) + StringTable.Lookup(1269182009);
            case FolderKind.CacheFolder:
                return this.GetFolder(FolderKind.DataFolder) + StringTable.Lookup(1269181989);
            case FolderKind.UserSubFolder:
                return this.GetFolder(FolderKind.UserFolder) + StringTable.Lookup(1269178840);
            case FolderKind.BackupFolder:
                return this.GetFolder(FolderKind.DataFolder) + StringTable.Lookup(1269178824);
            case FolderKind.RegisteredFolder:
                // Opens the current user's key for writing and returns null when the key is
                // absent.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(StringTable.Lookup(1269178871), true))
                {
                    return key == null ? null : (string) key.GetValue(StringTable.Lookup(1269178754));
                }
        }
        return null;
    }
}
