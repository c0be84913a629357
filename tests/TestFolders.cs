using System;
using System.IO;
using Xunit;

// Updater changes the process's current folder and UpdateJob reads the environment: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestFolders
{
    /// <summary>
    /// A new empty folder under the temporary folder, ending with a separator as every sync root does.
    /// </summary>
    public static string Create()
    {
        string path = Path.Combine(Path.GetTempPath(), "backend-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(path);
        return path;
    }
}
