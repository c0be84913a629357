/*
 * Runs the list command over a LocalStore holding two uploads, one made before and one after a
 * recorded time, then reads the written XML back. The root is expected to carry the since value
 * and a revision of 2, and to hold a single entry: the later file, with its path relative to the
 * store and the store copy's write time in ticks.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Xunit;

public sealed class ChangeListTests
{
    [Fact]
    public void ListsTheEntriesChangedAfterSinceWithTheRevision()
    {
        string store = TestFolders.Create();
        string source = TestFolders.Create();
        LocalStore local = new LocalStore(store);
        File.WriteAllText(source + "old.txt", "old");
        local.UploadFile(source + "old.txt", string.Empty);
        // Sleeps on both sides of the recorded time so the two uploads fall clearly before and
        // after it.
        Thread.Sleep(50);
        long since = DateTime.UtcNow.Ticks;
        Thread.Sleep(50);
        File.WriteAllText(source + "new.txt", "new");
        // This upload goes into the sub folder, so its entry name is expected as "sub" joined with
        // the file name.
        local.UploadFile(source + "new.txt", "sub");

        Assert.Equal(0, Program.Main(new string[] { "list", store, source + "list.xml", since.ToString() }));

        XmlDocument list = new XmlDocument();
        list.Load(source + "list.xml");
        Assert.Equal(StringTable.Lookup(1269178529), list.DocumentElement.Name);
        Assert.Equal(since.ToString(), list.DocumentElement.GetAttribute(StringTable.Lookup(1269179848)));
        // Two uploads are expected to give revision 2.
        Assert.Equal("2", list.DocumentElement.GetAttribute(StringTable.Lookup(1269179901)));
        XmlElement entry = (XmlElement) Assert.Single(list.DocumentElement.ChildNodes.Cast<XmlNode>());
        Assert.Equal(StringTable.Lookup(1269178453), entry.Name);
        Assert.Equal(Path.Combine("sub", "new.txt"), entry.GetAttribute(StringTable.Lookup(1269178433)));
        Assert.Equal(File.GetLastWriteTimeUtc(store + "sub/new.txt").Ticks.ToString(), entry.GetAttribute(StringTable.Lookup(1269178444)));
    }
}
