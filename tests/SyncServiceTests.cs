/*
 * Starts SyncServiceHost once on a free local port in a background thread, with its repositories
 * under one shared temporary root, and then drives it with the sync command and with UpdateJob.
 * Both static fields are set before the first test runs, so all tests share one host, and each
 * account's repository shows up as a folder of that name under the root.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// Sync through SyncClient and the background job, against the service's stand-in on 127.0.0.1.
/// </summary>
public sealed class SyncServiceTests
{
    /// <summary>
    /// Declared before ServiceUrl so its initializer runs first and the host thread started by
    /// StartService gets a real folder.
    /// </summary>
    private static readonly string Root = TestFolders.Create();
    private static readonly string ServiceUrl = SyncServiceTests.StartService();

    private static string StartService()
    {
        // Polls up to 100 times, 50 ms apart (about 5 s), until a TCP connection succeeds; if none
        // does, the URL is returned anyway.
        int port = TestHttpServer.GetFreePort();
        string url = "http://127.0.0.1:" + port + "/";
        Thread thread = new Thread(() => SyncServiceHost.Main(new string[] { url, SyncServiceTests.Root }));
        thread.IsBackground = true;
        thread.Start();
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }
        return url;
    }

    [Fact]
    public void PushesThroughTheServiceAndPullsIntoAnEmptyFolder()
    {
        string a = TestFolders.Create();
        string b = TestFolders.Create();
        Directory.CreateDirectory(a + "sub");
        File.WriteAllText(a + "sub/served.txt", "served");

        Assert.Equal(0, Program.Main(new string[] { "sync", a, SyncServiceTests.ServiceUrl, "carol" }));
        Assert.Equal("served", File.ReadAllText(SyncServiceTests.Root + "carol/sub/served.txt"));
        Assert.Equal(0, Program.Main(new string[] { "sync", b, SyncServiceTests.ServiceUrl, "carol" }));
        Assert.Equal("served", File.ReadAllText(b + "sub/served.txt"));
    }

    [Fact]
    public void TheJobSyncsTheSharedFolderAndRaisesFinished()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", TestFolders.Create());
        AppPaths.GetInstance().EnsureFolders();
        File.WriteAllText(AppPaths.GetInstance().GetFolder(FolderKind.SharedFolder) + "shared.txt", "shared");

        Assert.Equal("finished", SyncServiceTests.RunJob(SyncServiceTests.ServiceUrl));
        // The job was made with account "dave", so its upload is expected in the repository folder
        // of that name.
        Assert.Equal("shared", File.ReadAllText(SyncServiceTests.Root + "dave/shared.txt"));
    }

    [Fact]
    public void TheJobRaisesFailedWhenNothingListens()
    {
        // Nothing is started on this free port, so the pass can only fail.
        Assert.Equal("failed", SyncServiceTests.RunJob("http://127.0.0.1:" + TestHttpServer.GetFreePort() + "/"));
    }

    /// <summary>
    /// Starts a job, asks it for a pass and tells which events the pass raised.
    /// </summary>
    private static string RunJob(string url)
    {
        // A ten-minute interval, long compared with the 30-second wait below.
        UpdateJob job = new UpdateJob(url, "dave", TimeSpan.FromMinutes(10));
        ManualResetEvent finished = new ManualResetEvent(false);
        ManualResetEvent failed = new ManualResetEvent(false);
        job.AddFinished((sender, e) => finished.Set());
        job.AddFailed((sender, e) => failed.Set());
        Assert.True(job.IsReady());
        job.Signal();
        // Waits up to 30 s for either event, then 200 ms more so an event raised just after the
        // other still counts; the result can be "finished", "failed", both joined, or empty.
        WaitHandle.WaitAny(new WaitHandle[] { finished, failed }, 30000);
        Thread.Sleep(200);
        return (finished.WaitOne(0) ? "finished" : string.Empty) + (failed.WaitOne(0) ? "failed" : string.Empty);
    }
}
