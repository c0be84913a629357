/*
 * Runs the sync command between temporary folders and a LocalStore folder, then checks the files
 * on each side. One test pushes a tree into the store and pulls it into an empty folder, keeping
 * write times. One holds the store's lock first and expects the pass to change nothing. One
 * changes the same files on two sides and expects the copy with the later write time to win in
 * both directions.
 */
using System;
using System.IO;
using Xunit;

public sealed class FolderSyncTests
{
    /// <summary>
    /// A fixed past UTC time, so the test can tell whether a pulled file kept its write time or got
    /// the time of the copy.
    /// </summary>
    private static readonly DateTime OldTime = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);

    [Fact]
    public void PushesAFolderAndPullsItIntoAnEmptyOne()
    {
        string a = TestFolders.Create();
        string b = TestFolders.Create();
        string store = TestFolders.Create();
        Directory.CreateDirectory(a + "sub");
        File.WriteAllText(a + "top.txt", "top");
        File.WriteAllText(a + "sub/inner.txt", "inner");
        File.SetLastWriteTimeUtc(a + "sub/inner.txt", FolderSyncTests.OldTime);
        // A file with a name from the string table is placed in the folder and is expected never
        // to reach the store.
        File.WriteAllText(a + StringTable.Lookup(1269178551), "never uploaded");

        Assert.Equal(0, Program.Main(new string[] { "sync", a, store }));
        Assert.Equal("inner", File.ReadAllText(store + "sub/inner.txt"));
        // After the push, neither that file nor the entry with the second looked-up name may be
        // left in the store.
        Assert.False(File.Exists(store + StringTable.Lookup(1269178551)));
        Assert.False(File.Exists(store + StringTable.Lookup(1269178507)));

        Assert.Equal(0, Program.Main(new string[] { "sync", b, store }));
        Assert.Equal("top", File.ReadAllText(b + "top.txt"));
        Assert.Equal("inner", File.ReadAllText(b + "sub/inner.txt"));
        Assert.Equal(FolderSyncTests.OldTime, File.GetLastWriteTimeUtc(b + "sub/inner.txt"));
    }

    [Fact]
    public void AHeldLockStopsThePassAndLeavesBothSides()
    {
        string a = TestFolders.Create();
        string store = TestFolders.Create();
        File.WriteAllText(a + "top.txt", "top");
        // The lock is taken through a separate LocalStore and never released, so the sync pass
        // finds it held.
        Assert.True(new LocalStore(store).AcquireLock());

        Program.Main(new string[] { "sync", a, store });

        // The store must hold only the entry the lock left, and the local folder only its own
        // file.
        Assert.Equal(new string[] { store + StringTable.Lookup(1269179871) }, Directory.GetFileSystemEntries(store));
        Assert.Equal(new string[] { a + "top.txt" }, Directory.GetFileSystemEntries(a));
    }

    [Fact]
    public void AFileChangedOnBothSidesKeepsTheNewerCopy()
    {
        string a = TestFolders.Create();
        string b = TestFolders.Create();
        string store = TestFolders.Create();
        File.WriteAllText(a + "x.txt", "first");
        File.WriteAllText(a + "y.txt", "first");
        Program.Main(new string[] { "sync", a, store });
        Program.Main(new string[] { "sync", b, store });

        // x.txt: a writes at +10 and syncs, then b writes at +5, so a's copy stays in the store
        // and replaces b's. y.txt: b writes at +20, later than a's +10, so b's copy goes to the
        // store.
        DateTime now = DateTime.UtcNow;
        FolderSyncTests.Write(a + "x.txt", "from a", now.AddMinutes(10));
        FolderSyncTests.Write(a + "y.txt", "from a", now.AddMinutes(10));
        Program.Main(new string[] { "sync", a, store });
        FolderSyncTests.Write(b + "x.txt", "from b", now.AddMinutes(5));
        FolderSyncTests.Write(b + "y.txt", "from b", now.AddMinutes(20));
        Program.Main(new string[] { "sync", b, store });

        Assert.Equal("from a", File.ReadAllText(b + "x.txt"));
        Assert.Equal("from a", File.ReadAllText(store + "x.txt"));
        Assert.Equal("from b", File.ReadAllText(b + "y.txt"));
        Assert.Equal("from b", File.ReadAllText(store + "y.txt"));
    }

    /// <summary>
    /// The write time is set after writing, because writing would set it to the current time.
    /// </summary>
    private static void Write(string path, string text, DateTime writeTime)
    {
        File.WriteAllText(path, text);
        File.SetLastWriteTimeUtc(path, writeTime);
    }
}
