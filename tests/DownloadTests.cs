/*
 * Tests DownloadManager, directly and through the download command, against a TestHttpServer
 * serving 5000 random bytes. xUnit makes a new instance for each test, so each test gets its own
 * server and data. The cases are a plain download, finishing a partial file with a Range request
 * (also at an offset past 2 GiB), dropping the query from the saved name, refusing an HTML
 * response and refusing an empty address.
 */
using System;
using System.IO;
using Xunit;

public sealed class DownloadTests
{
    private readonly TestHttpServer server = new TestHttpServer();

    private readonly byte[] data = new byte[5000];

    public DownloadTests()
    {
        // The fixed seed 7 gives the same bytes on every run.
        new Random(7).NextBytes(this.data);
        this.server.Add("data.bin", this.data, "application/octet-stream");
    }

    [Fact]
    public void DownloadsIntoAFolder()
    {
        string folder = TestFolders.Create();

        Assert.Equal(0, Program.Main(new string[] { "download", this.server.Url + "data.bin", folder }));

        Assert.Equal(this.data, File.ReadAllBytes(folder + "data.bin"));
    }

    [Fact]
    public void CompletesAPartialCopyWithARangedRequest()
    {
        string folder = TestFolders.Create();
        // The first 1200 bytes are already on disk, so the only request should ask for
        // "bytes=1200-" and the file should end up whole.
        byte[] part = new byte[1200];
        Array.Copy(this.data, part, part.Length);
        File.WriteAllBytes(folder + "data.bin", part);

        DownloadManager manager = new DownloadManager();
        manager.DownloadToFolder(this.server.Url + "data.bin", folder);

        Assert.Equal(Path.GetFullPath(folder + "data.bin"), manager.GetDownloadedPath());
        Assert.Equal(this.data, File.ReadAllBytes(folder + "data.bin"));
        Assert.Equal(new string[] { "bytes=1200-" }, this.server.Ranges.ToArray());
    }

    [Fact]
    public void ResumesAPartialCopyOfMoreThan2GiB()
    {
        string path = TestFolders.Create() + "large.bin";
        // 1L << 31 is 2147483648, one past int.MaxValue, so the expected header shows the offset
        // carried as a long.
        long skipped = 1L << 31;
        this.server.Add("large.bin", skipped, this.data, "application/octet-stream");
        using (FileStream stream = File.Create(path))
        {
            // SetLength makes a file of that size without writing its bytes.
            stream.SetLength(skipped);
        }

        new DownloadManager().DownloadToFolder(this.server.Url + "large.bin", Path.GetDirectoryName(path));

        Assert.Equal(new string[] { "bytes=2147483648-" }, this.server.Ranges.ToArray());
        Assert.Equal(skipped + this.data.Length, new FileInfo(path).Length);
        File.Delete(path);
    }

    [Fact]
    public void NamesTheFileWithoutTheQuery()
    {
        string folder = TestFolders.Create();
        DownloadManager manager = new DownloadManager();

        manager.DownloadToFolder(this.server.Url + "data.bin?v=2", folder);

        Assert.Equal(Path.GetFullPath(folder + "data.bin"), manager.GetDownloadedPath());
        Assert.Equal(this.data, File.ReadAllBytes(folder + "data.bin"));
    }

    [Fact]
    public void AnHtmlPageIsReportedAsNotFound()
    {
        string url = this.server.Url + "page.bin";
        // The content type is built from a string table entry; a response of that type is expected
        // to be refused with the not-found message.
        this.server.Add("page.bin", this.data, "text/" + StringTable.Lookup(1269182246) + "; charset=utf-8");

        ArgumentException error = Assert.Throws<ArgumentException>(() => new DownloadManager().DownloadToFolder(url, TestFolders.Create()));

        // The message is expected to be the ResourceStrings not-found format with the URL filled
        // in.
        Assert.Equal(string.Format(ResourceStrings.GetNotFoundMessage(), url), error.Message);
        Assert.Contains(url, error.Message);
    }

    [Fact]
    public void AnEmptyAddressIsRefused()
    {
        // An empty string, not null, is expected to raise ArgumentNullException, and its parameter
        // name is taken from the string table.
        ArgumentNullException error = Assert.Throws<ArgumentNullException>(() => new DownloadManager().DownloadToFolder(string.Empty, TestFolders.Create()));

        Assert.Equal(StringTable.Lookup(1269182166), error.ParamName);
    }
}
