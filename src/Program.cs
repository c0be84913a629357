/*
 * Picks a command from the first argument and the argument count, builds the objects that command
 * needs and runs it once. sync pairs a local folder with either a LocalStore folder (three
 * arguments) or a SyncClient given a service URL and a repository (four), and hands both to
 * FolderSynchronizer.Run. service makes sure the AppPaths folders exist, starts an UpdateJob, asks
 * it for one pass and keeps the process alive until standard input gives a line. Any other shape
 * of arguments prints the usage text and returns 2; each handled command returns 0, and exceptions
 * are not caught here.
 */
using System;
using System.IO;

/// <summary>
/// The start: runs one command with its arguments. Folder arguments are given a trailing
/// separator, since the classes strip a root from a path by string replacement.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // With no arguments the command is empty, which matches no branch and ends in the usage
        // text.
        string command = args.Length > 0 ? args[0] : string.Empty;
        if (command == "sync" && args.Length == 3)
        {
            new FolderSynchronizer(Program.AsFolder(args[1]), new LocalStore(Program.AsFolder(args[2]))).Run();
        }
        else if (command == "sync" && args.Length == 4)
        {
            new FolderSynchronizer(Program.AsFolder(args[1]), new SyncClient(args[2], args[3])).Run();
        }
        else if (command == "service" && (args.Length == 3 || args.Length == 4))
        {
            AppPaths.GetInstance().EnsureFolders();
            // The interval defaults to one minute; the optional fourth argument is a number of
            // minutes parsed with the current culture, so text that is not a number throws
            // FormatException.
            UpdateJob job = new UpdateJob(args[1], args[2], TimeSpan.FromMinutes(args.Length == 4 ? double.Parse(args[3]) : 1));
            // IsReady is called before Signal, as the tests also do, but its result is not checked
            // here.
            job.IsReady();
            job.Signal();
            // Blocks until a line or the end of input arrives, so the job runs meanwhile; once
            // this returns, Main returns 0.
            Console.In.ReadLine();
        }
        else if (command == "update" && args.Length >= 5)
        {
            RepositoryInfo repository = new RepositoryInfo();
            repository.Description = args[1];
            repository.RootPath = Program.AsFolder(args[2]);
            repository.ServerUrl = args[3];
            // Version needs at least a major and a minor part, such as "1.5"; a bare "1" throws.
            repository.ProtocolVersion = new Version(args[4]);
            // The flags are searched for from index 5 on, so they may come in either order after
            // the version; with exactly five arguments the search starts at the end and finds
            // nothing.
            repository.IsLocal = Array.IndexOf(args, "admin", 5) >= 0;
            repository.IsReadOnly = Array.IndexOf(args, "readonly", 5) >= 0;
            new Updater(repository).Update();
        }
        else if (command == "download" && (args.Length == 2 || args.Length == 3))
        {
            DownloadManager manager = new DownloadManager();
            if (args.Length == 3)
            {
                manager.DownloadToFolder(args[1], Program.AsFolder(args[2]));
            }
            else
            {
                manager.Download(args[1]);
            }
            // Both forms of the command print whatever path the manager reports.
            Console.Out.WriteLine(manager.GetDownloadedPath());
        }
        else if (command == "list" && (args.Length == 3 || args.Length == 4))
        {
            LocalStore store = new LocalStore(Program.AsFolder(args[1]));
            // since defaults to 0, and the same value is passed both to FetchUpdates and into the
            // manifest.
            long since = args.Length == 4 ? long.Parse(args[3]) : 0L;
            store.WriteManifest(store.FetchUpdates(since), args[2], since);
        }
        else
        {
            Console.Error.WriteLine("usage: sync <folder> <store-folder> | sync <folder> <service-url> <repository> | service <service-url> <account> [minutes] | update <manifest-url> <staging-folder> <product> <version> [admin] [readonly] | download <url> [folder] | list <store-folder> <file> [since-ticks]");
            return 2;
        }
        return 0;
    }

    /// <summary>
    /// Appends the platform separator unless the path already ends with it: on Unix "data" becomes
    /// "data/", and "data\" also gets a "/" because only the platform separator is checked.
    /// </summary>
    private static string AsFolder(string path)
    {
        if (path.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            return path;
        }
        return path + Path.DirectorySeparatorChar;
    }
}
