/*
 * Checks AppPaths on a fresh temporary root: EnsureFolders creates the listed kinds under that
 * root and reports a first run only the first time, and a kind that is not registered gives null.
 */
using System.IO;
using Xunit;

public sealed class AppPathsTests
{
    [Fact]
    public void EnsureFoldersCreatesTheFoldersAndTellsTheFirstRun()
    {
        // The root is given without a trailing separator; each folder is still expected to start
        // with it, and the shared folder to end with a separator.
        string root = TestFolders.Create() + "data";
        AppPaths paths = new AppPaths(root);

        paths.EnsureFolders();

        Assert.True(paths.IsFirstRun());
        foreach (FolderKind kind in new FolderKind[] { FolderKind.UserFolder, FolderKind.UserSubFolder, FolderKind.CacheFolder, FolderKind.SharedFolder, FolderKind.BackupFolder })
        {
            Assert.StartsWith(root, paths.GetFolder(kind));
            Assert.True(Directory.Exists(paths.GetFolder(kind)));
        }
        Assert.EndsWith(Path.DirectorySeparatorChar.ToString(), paths.GetFolder(FolderKind.SharedFolder));

        // A second instance over the same root finds the folders already there, so it is no longer
        // a first run.
        AppPaths again = new AppPaths(root);
        again.EnsureFolders();
        Assert.False(again.IsFirstRun());
    }

    [Fact]
    public void AFolderThatIsNotRegisteredIsNull()
    {
        Assert.Null(new AppPaths(TestFolders.Create()).GetFolder(FolderKind.RegisteredFolder));
    }
}
