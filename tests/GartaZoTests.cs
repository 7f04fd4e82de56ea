using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using GartaZo;
using Xunit;

namespace Enterprise.Tests
{
    // H1: the 020 GartaZo SDK, as 003 calls it, against the Brasavex stand-in started here.
    public class GartaZoTests : IClassFixture<GartaZoTests.StandIn>
    {
        public class StandIn : IDisposable
        {
            public readonly string Root = Path.Combine(Path.GetTempPath(), "brasavex-" + Guid.NewGuid().ToString("N"));
            public readonly string Endpoint;
            readonly Brasavex.Server server;

            public StandIn()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                server = new Brasavex.Server(Path.Combine(Root, "store"), port, new[] { "key1:app1:bob:secret" }).Start();
                Endpoint = "http://127.0.0.1:" + port;
            }

            public Session Login() { return new Session("key1", "bob", "secret", "app1", Endpoint); }

            public void Dispose()
            {
                server.Dispose();
                Directory.Delete(Root, true);
            }
        }

        readonly StandIn standIn;

        public GartaZoTests(StandIn standIn) { this.standIn = standIn; }

        // Folder listing pages and sorts on the service; the SDK reads the page and the totals.
        [Fact]
        public void ListsFoldersPagedAndSorted()
        {
            var session = standIn.Login();
            session.GetRootFolder(1, 1, FolderSortCode.Name, false).CreateFolders(new[] { "paged/b", "paged/a", "paged/c" });

            var second = session.GetFolder("paged", 2, 2, FolderSortCode.Name, false);
            Assert.Equal(new[] { "c" }, second.Folders.Select(f => f.Name));
            Assert.Equal(3, second.TotalFolderCount);
            Assert.Equal(1, second.PageFolderCount);

            var descending = session.GetFolder("paged", 1, 2, FolderSortCode.Name, true);
            Assert.Equal(new[] { "c", "b" }, descending.Folders.Select(f => f.Name));
            Assert.Equal("//app1/bob/paged/c", descending.Folders[0].Path);
        }

        // 003's upload session hands out the SDK's storage node; its client posts the form to
        // upload.ashx. The SDK's download and the download link 003 hands out return the same bytes.
        [Fact]
        public void UploadedBytesDownloadTheSame()
        {
            var session = standIn.Login();
            byte[] bytes = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            string local = Path.Combine(standIn.Root, "report.bin");
            System.IO.File.WriteAllBytes(local, bytes);

            var node = session.GetFileUploader("docs/report.bin").GetUploadStorageNodeLBA(bytes.Length, "docs", null);
            new WebClient().UploadFile("http://" + node.Host + "/upload.ashx?uploadToken=" + node.AccessToken + "&destFolderPath=docs", local);

            var copy = new MemoryStream();
            session.GetFileDownloader().DownloadToStream("docs/report.bin", copy);
            Assert.Equal(bytes, copy.ToArray());
            Assert.Equal(bytes, new WebClient().DownloadData(session.GetFileDownloader().GetDownloadLink4SeveralHrsLBA("docs/report.bin", null)));

            var info = session.GetFileInfo("docs/report.bin");
            var file = session.GetFolder("docs", 1, 500, FolderSortCode.Name, false).Files.Single();
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            Assert.Equal(new object[] { (long)bytes.Length, md5 }, new object[] { info.Size, info.Etag });
            Assert.Equal(new object[] { (long)bytes.Length, md5 }, new object[] { file.SizeBytes, file.MD5 });

            // 003's rename tells a file from a folder by this listing error.
            string message = Assert.Throws<BrasavexException>(() => session.GetFolder("docs/report.bin", 1, 1, FolderSortCode.Name, false)).Message.ToLower();
            Assert.True(message.Contains("invalid") && message.Contains("path"), message);
        }

        // When the service no longer knows the session (expired; here ended by Logout), the next
        // command gets 80006 and the SDK logs in again and retries.
        [Fact]
        public void ExpiredSessionLogsInAgain()
        {
            var session = standIn.Login();
            string first = session.AccountLogin.SessionToken;
            Transport.ExecuteCommand(APICommands.LOGOUT, new APIParam[0], session.AccountLogin);

            Assert.NotNull(session.GetRootFolder(1, 10, FolderSortCode.Name, false).Folders);
            Assert.NotEqual(first, session.AccountLogin.SessionToken);
        }

        [Fact]
        public void ErrorCodesSurfaceAsBrasavexException()
        {
            Assert.Equal(65012, Assert.Throws<BrasavexException>(() => new Session("key1", "bob", "wrong", "app1", standIn.Endpoint)).ResponseCode);
            var session = standIn.Login();
            Assert.Equal(70001, Assert.Throws<BrasavexException>(() => session.GetFolder("missing", 1, 1, FolderSortCode.Name, false)).ResponseCode);
            Assert.Equal(70002, Assert.Throws<BrasavexException>(() => session.DeleteFiles(new[] { "missing.txt" })).ResponseCode);
        }
    }
}
