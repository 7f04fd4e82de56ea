/*
 * Runs the GartaZo SDK against a Brasavex server that the StandIn fixture starts once for the
 * whole class, which xUnit shares between tests through IClassFixture. StandIn picks a free port,
 * starts the server with a store under its Root and two accounts, bob and zed, under key1/app1,
 * and accepts the server's certificate for https uploads. Its helpers log in, make child accounts
 * and lay out local folders to upload. The server and its store stay up across tests, so each test
 * uses its own folder names or child accounts, and most delete the children they made. Server
 * errors are checked by the ResponseCode on BrasavexException, while SDK-side refusals raise
 * SDKException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Xml;
using GartaZo;
using Xunit;

namespace Enterprise.Tests
{
    // H1: the 020 GartaZo SDK, as 003 calls it, against the Brasavex stand-in started here.
    public class GartaZoTests : IClassFixture<GartaZoTests.StandIn>
    {
        /// <summary>
        /// Built once for the class by xUnit and disposed after its last test, which stops the
        /// server and deletes Root with everything uploaded.
        /// </summary>
        public class StandIn : IDisposable
        {
            /// <summary>
            /// The GUID suffix keeps each run apart. The folder holds the server's store and the
            /// local files the tests write.
            /// </summary>
            public readonly string Root = Path.Combine(Path.GetTempPath(), "brasavex-" + Guid.NewGuid().ToString("N"));
            public readonly string Endpoint;
            readonly Brasavex.Server server;

            public StandIn()
            {
                // The server listens on plain http on this port; Endpoint is what every Session is
                // given.
                int port = FreePort();
                // Each credential reads key:app:user:password, matching how Login passes them. bob
                // is the master in most tests, and zed is a second master under the same key.
                server = new Brasavex.Server(Path.Combine(Root, "store"), port, new[] { "key1:app1:bob:secret", "key1:app1:zed:secret" }).Start();
                Endpoint = "http://127.0.0.1:" + port;
                // The SDK's uploader posts over https to the upload node; trust the stand-in's certificate.
                string pinned = server.Certificate.GetCertHashString();
                // Accepts a certificate with no errors, or one whose hash equals the server's. The
                // callback is process-wide, so it applies to every https request made while these
                // tests run.
                ServicePointManager.ServerCertificateValidationCallback = (s, c, chain, e) => e == SslPolicyErrors.None || c.GetCertHashString() == pinned;
            }

            public static int FreePort()
            {
                // Port 0 makes the system pick a free loopback port. Reading it back and then
                // stopping the listener leaves it free for the caller to bind.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                return port;
            }

            public Session Login() { return new Session("key1", "bob", "secret", "app1", Endpoint); }

            /// <summary>
            /// Logs in as bob through LoginMasterAccount, which returns a session able to manage
            /// child accounts.
            /// </summary>
            public MasterAccountSession Master() { return Session.LoginMasterAccount("key1", "bob", "secret", "app1", Endpoint); }

            public void Child(MasterAccountSession master, string name)
            {
                // The child's password is "pw-" plus its name, which the tests use to log in as
                // it.
                master.CreateChildAccount(name, "pw-" + name, "First", "Last", null, null, null, EmailFormat.Text, null, null, null, null, Countries.Germany, null);
            }

            // A local folder: a.txt ("alpha") and sub/b.txt ("beta").
            public string LocalFolder(string name)
            {
                // Creating the sub path also creates the named folder itself, so both files can be
                // written straight after.
                string local = Path.Combine(Root, name);
                Directory.CreateDirectory(Path.Combine(local, "sub"));
                System.IO.File.WriteAllText(Path.Combine(local, "a.txt"), "alpha");
                System.IO.File.WriteAllText(Path.Combine(local, "sub", "b.txt"), "beta");
                return local;
            }

            public void Dispose()
            {
                // The server goes first, since its store lives inside Root.
                server.Dispose();
                Directory.Delete(Root, true);
            }
        }

        readonly StandIn standIn;

        /// <summary>
        /// xUnit hands the shared fixture to each test instance.
        /// </summary>
        public GartaZoTests(StandIn standIn) { this.standIn = standIn; }

        // Folder listing pages and sorts on the service; the SDK reads the page and the totals.
        [Fact]
        public void ListsFoldersPagedAndSorted()
        {
            var session = standIn.Login();
            // Created in an order other than by name, so the sort on the service is what gives a,
            // b, c.
            session.GetRootFolder(1, 1, FolderSortCode.Name, false).CreateFolders(new[] { "paged/b", "paged/a", "paged/c" });

            // Page 2 at two per page of three sorted names holds only "c". TotalFolderCount counts
            // all three, and PageFolderCount counts just this page.
            var second = session.GetFolder("paged", 2, 2, FolderSortCode.Name, false);
            Assert.Equal(new[] { "c" }, second.Folders.Select(f => f.Name));
            Assert.Equal(3, second.TotalFolderCount);
            Assert.Equal(1, second.PageFolderCount);

            // The first descending page of two is c then b, and the Path includes app and user as
            // //app1/bob/....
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
            // Each byte is i*7 cut to 8 bits, so the pattern repeats every 256; for example i = 37
            // gives 259, stored as 3.
            byte[] bytes = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();
            string local = Path.Combine(standIn.Root, "report.bin");
            System.IO.File.WriteAllBytes(local, bytes);

            var node = session.GetFileUploader("docs/report.bin").GetUploadStorageNodeLBA(bytes.Length, "docs", null);
            // The token and destination folder go in the query string, and WebClient.UploadFile
            // sends the file as a multipart form POST.
            new WebClient().UploadFile("http://" + node.Host + "/upload.ashx?uploadToken=" + node.AccessToken + "&destFolderPath=docs", local);

            var copy = new MemoryStream();
            session.GetFileDownloader().DownloadToStream("docs/report.bin", copy);
            Assert.Equal(bytes, copy.ToArray());
            // The link is fetched by a plain WebClient without the session, and it still returns
            // the same bytes.
            Assert.Equal(bytes, new WebClient().DownloadData(session.GetFileDownloader().GetDownloadLink4SeveralHrsLBA("docs/report.bin", null)));
            // A download that fails is reported, and leaves no file behind.
            string missing = Path.Combine(standIn.Root, "missing.bin");
            Assert.ThrowsAny<Exception>(() => session.GetFileDownloader().DownloadToLocalFile("docs/missing.bin", missing, true));
            Assert.False(System.IO.File.Exists(missing));

            var info = session.GetFileInfo("docs/report.bin");
            var file = session.GetFolder("docs", 1, 500, FolderSortCode.Name, false).Files.Single();
            // Etag and MD5 are the lowercase hex MD5 of the content, built here the same way for
            // comparison.
            string md5 = BitConverter.ToString(MD5.Create().ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            // Sizes come back as long, hence the cast: a boxed int never equals a boxed long.
            Assert.Equal(new object[] { (long)bytes.Length, md5 }, new object[] { info.Size, info.Etag });
            Assert.Equal(new object[] { (long)bytes.Length, md5 }, new object[] { file.SizeBytes, file.MD5 });

            // 003's rename tells a file from a folder by this listing error.
            string message = Assert.Throws<BrasavexException>(() => session.GetFolder("docs/report.bin", 1, 1, FolderSortCode.Name, false)).Message.ToLower();
            // Only the words "invalid" and "path" are relied on, after lowercasing, so the rest of
            // the message can change.
            Assert.True(message.Contains("invalid") && message.Contains("path"), message);
        }

        // When the service no longer knows the session (expired; here ended by Logout), the next
        // command gets 80006 and the SDK logs in again and retries.
        [Fact]
        public void ExpiredSessionLogsInAgain()
        {
            var session = standIn.Login();
            // Kept to show that a new token is issued later.
            string first = session.AccountLogin.SessionToken;
            // LOGOUT through Transport ends the session on the server while the Session object
            // still holds the old token.
            Transport.ExecuteCommand(APICommands.LOGOUT, new APIParam[0], session.AccountLogin);

            // Succeeds although the session was ended; the changed token on the next line shows a
            // new login took place.
            Assert.NotNull(session.GetRootFolder(1, 10, FolderSortCode.Name, false).Folders);
            Assert.NotEqual(first, session.AccountLogin.SessionToken);
        }

        // The README's 020 example: a master account's calls, each answer kept by the stand-in.
        [Fact]
        public void MasterAccountExample()
        {
            var master = standIn.Master();
            standIn.Child(master, "ann");
            standIn.Child(master, "cid");
            Assert.Equal(new[] { "ann", "cid" }, master.ListChildAccounts(1, 10));

            // While impersonating, the uploader, listings and sideloads act on ann's account.
            master.ImpersonateUser("ann");
            var uploader = master.GetFileUploader("ann", "/");
            // The local photos folder, with its sub folder, lands under ann's root, and progress
            // then reads 100.
            uploader.UploadFolder(standIn.LocalFolder("photos"), true);
            Assert.Equal(100, uploader.GetPercentageUploaded());
            var photos = master.GetFolder("photos", 1, 10, FolderSortCode.Name, false);
            Assert.Equal(new[] { "sub" }, photos.Folders.Select(f => f.Name));
            Assert.Equal(new[] { "a.txt" }, photos.Files.Select(f => f.Name));
            // Hosting a.txt here is what makes it appear in ann's hosted list below.
            photos.Files[0].HostItem();

            // Sideload both ways from a link the stand-in serves on this machine.
            string link = master.GetFileDownloader().GetDownloadLink4SeveralHrs("//app1/ann/photos/a.txt");
            // Sideloading into sub keeps the name a.txt, while into photos the file is saved as
            // copy.txt. The download from sub/a.txt then reads "alpha", the content fetched from
            // the link.
            photos.Folders[0].SideloadUrl(link);
            photos.SideloadUrl(link, "copy.txt", null);
            var copy = new MemoryStream();
            master.GetFileDownloader().DownloadToStream("//app1/ann/photos/sub/a.txt", copy);
            Assert.Equal("alpha", System.Text.Encoding.UTF8.GetString(copy.ToArray()));
            Assert.Equal(new[] { "a.txt", "copy.txt" }, master.GetFolder("photos", 1, 10, FolderSortCode.Name, false).Files.Select(f => f.Name));
            // Stopped before logging in as ann directly.
            master.StopUserImpersonation();

            var ann = new Session("key1", "ann", "pw-ann", "app1", standIn.Endpoint);
            // ann's hosted list holds the file hosted while impersonating, and bob's own list
            // stays empty.
            Assert.Equal(new[] { "File : /photos/a.txt" }, ann.ListHostedItems(1, 10).Select(h => h.ToString()));
            Assert.Empty(master.ListHostedItems(1, 10));

            var notes = new XmlDocument();
            notes.LoadXml("<notes><plan>gold + extra</plan></notes>");
            // Notes are kept per child as XML, and a child with none set returns null.
            master.SetAccountNotes("ann", notes);
            Assert.Equal("gold + extra", master.GetAccountNotes("ann").SelectSingleNode("notes/plan").InnerText);
            Assert.Null(master.GetAccountNotes("cid"));

            // ann holds 19 bytes (5 + 4 + 5 + 5): under a limit of 20 a 4-byte upload is refused.
            master.SetAccountLimits("ann", new[] { new AccountLimitData { Type = LimitFeature.StorageAmount, Value = 20 } });
            // A raw command reads the limits back; the first Limit element holds the type and
            // value just set.
            var limits = Transport.ExecuteCommand(APICommands.GET_ACCOUNT_LIMITS, new[] { new APIParam("userName", "ann") }, master.AccountLogin);
            Assert.Equal("StorageAmount=20", limits.SelectSingleNode("Response/Limit/Type").InnerText + "=" + limits.SelectSingleNode("Response/Limit/Value").InnerText);
            var over = master.GetFileUploader("ann", "more");
            // b.txt is 4 bytes, and 19 + 4 = 23 is over the limit of 20, so the server refuses
            // with 80021.
            Assert.Equal(80021, Assert.Throws<BrasavexException>(() => over.UploadFiles(new[] { Path.Combine(standIn.Root, "photos", "sub", "b.txt") })).ResponseCode);

            master.DeleteChildAccount("ann");
            master.DeleteChildAccount("cid");
            Assert.Empty(master.ListChildAccounts(1, 10));
            // Logging in as a deleted child fails with 65012, the same code a wrong password gives
            // further down.
            Assert.Equal(65012, Assert.Throws<BrasavexException>(() => new Session("key1", "ann", "pw-ann", "app1", standIn.Endpoint)).ResponseCode);
        }

        // Impersonating, the master's commands name the child's account: what it makes there the child
        // sees in its own session; stopping goes back to the master's files.
        [Fact]
        public void ImpersonationActsOnTheChildAccount()
        {
            var master = standIn.Master();
            standIn.Child(master, "dan");
            master.ImpersonateUser("dan");
            // Made while impersonating, so the folder lands in dan's root, not bob's.
            master.GetRootFolder(1, 10, FolderSortCode.Name, false).CreateFolders(new[] { "from-master" });
            // Listing hosted items while impersonating is refused with SDKException, not a server
            // code.
            Assert.Throws<SDKException>(() => master.ListHostedItems(1, 10));
            master.StopUserImpersonation();

            var dan = new Session("key1", "dan", "pw-dan", "app1", standIn.Endpoint);
            Assert.Equal(new[] { "from-master" }, dan.GetRootFolder(1, 10, FolderSortCode.Name, false).Folders.Select(f => f.Name));
            Assert.DoesNotContain("from-master", master.GetRootFolder(1, 100, FolderSortCode.Name, false).Folders.Select(f => f.Name));
            // A child reaches neither its master's files nor other accounts'.
            Assert.Equal(80003, Assert.Throws<BrasavexException>(() => dan.GetFolder("//app1/bob/", 1, 1, FolderSortCode.Name, false)).ResponseCode);
            master.DeleteChildAccount("dan");
        }

        [Fact]
        public void UnknownOrDuplicateChildRefused()
        {
            var master = standIn.Master();
            // Delete, notes and limits on an unknown name all give this same code.
            int unknown = (int)ResponseCode.UserNameNotFoundUnderAppKey;
            Assert.Equal(unknown, Assert.Throws<BrasavexException>(() => master.DeleteChildAccount("nobody")).ResponseCode);
            Assert.Equal(unknown, Assert.Throws<BrasavexException>(() => master.GetAccountNotes("nobody")).ResponseCode);
            Assert.Equal(unknown, Assert.Throws<BrasavexException>(() => master.SetAccountLimits("nobody", new AccountLimitData[0])).ResponseCode);
            standIn.Child(master, "eve");
            // A second child with the same name is refused with the duplicate-name code.
            Assert.Equal((int)ResponseCode.DuplicateUserNameUnderAppKey, Assert.Throws<BrasavexException>(() => standIn.Child(master, "eve")).ResponseCode);
            // Only its own master manages a child.
            var other = Session.LoginMasterAccount("key1", "zed", "secret", "app1", standIn.Endpoint);
            // zed, another master under the same key, gets the unknown-user code for bob's child.
            Assert.Equal(unknown, Assert.Throws<BrasavexException>(() => other.DeleteChildAccount("eve")).ResponseCode);
            master.DeleteChildAccount("eve");
        }

        // UploadFiles keeps the files' folders below the one they share; progress ends at 100, and an
        // uploader runs once.
        [Fact]
        public void UploadFilesReachesHundredPercent()
        {
            var session = standIn.Login();
            string local = standIn.LocalFolder("batch");
            // 10000 zero bytes, so the batch has one larger file beside the two small ones.
            System.IO.File.WriteAllBytes(Path.Combine(local, "sub", "big.bin"), new byte[10000]);
            var uploader = session.GetFileUploader("batch");
            // A new uploader reports 0 before it has sent anything.
            Assert.Equal(0, uploader.GetPercentageUploaded());
            uploader.UploadFiles(new[] { Path.Combine(local, "a.txt"), Path.Combine(local, "sub", "b.txt"), Path.Combine(local, "sub", "big.bin") });
            Assert.Equal(100, uploader.GetPercentageUploaded());
            Assert.True(uploader.IsUploadDone);
            // The files under sub land in batch/sub, because the local folder is the one all three
            // files share.
            Assert.Equal(new[] { "b.txt", "big.bin" }, session.GetFolder("batch/sub", 1, 10, FolderSortCode.Name, false).Files.Select(f => f.Name));
            // The same uploader refuses a second run with SDKException.
            Assert.Throws<SDKException>(() => uploader.UploadFiles(new[] { Path.Combine(local, "a.txt") }));
        }

        // A sideload whose URL cannot be fetched fails with SideloadError and says so to the callback URL.
        [Fact]
        public void FailedSideloadReportsToCallback()
        {
            // Listens on a free port for the failure report; GetContextAsync completes on the
            // first request that arrives.
            var callback = new HttpListener();
            string address = "http://127.0.0.1:" + StandIn.FreePort() + "/done/";
            callback.Prefixes.Add(address);
            callback.Start();
            var told = callback.GetContextAsync().ContinueWith(t =>
            {
                // Reads the body, then closes the response so the server's callback request can
                // finish.
                string body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                t.Result.Response.Close();
                return body;
            });
            var root = standIn.Login().GetRootFolder(1, 1, FolderSortCode.Name, false);
            // The link path was never created on the server, so the fetch fails and the SDK raises
            // SideloadError.
            Assert.Equal((int)ResponseCode.SideloadError, Assert.Throws<BrasavexException>(() => root.SideloadUrl(standIn.Endpoint + "/dl/none/x.txt", "x.txt", address)).ResponseCode);
            // told.Result waits for the callback to arrive; its body carries ResponseCode=70120.
            Assert.Contains("ResponseCode=70120", told.Result);
            callback.Close();
        }

        [Fact]
        public void ErrorCodesSurfaceAsBrasavexException()
        {
            // Each error code is read off the exception: 65012 for a wrong password, 70001 for a
            // missing folder and 70002 for deleting a missing file.
            Assert.Equal(65012, Assert.Throws<BrasavexException>(() => new Session("key1", "bob", "wrong", "app1", standIn.Endpoint)).ResponseCode);
            var session = standIn.Login();
            Assert.Equal(70001, Assert.Throws<BrasavexException>(() => session.GetFolder("missing", 1, 1, FolderSortCode.Name, false)).ResponseCode);
            Assert.Equal(70002, Assert.Throws<BrasavexException>(() => session.DeleteFiles(new[] { "missing.txt" })).ResponseCode);
        }
    }
}
