/*
 * Starts a local server process once per test class on a free loopback port, then reroutes
 * requests for the service's https host to it, so the client library's calls reach that process.
 * The fixture owns the process and a temporary data folder, and disposal kills one and deletes the
 * other. One test drives a signed-in client through folders, a form upload, listing, download,
 * renames and removals; the other checks that a failed sign-in makes later calls fail.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using ShareFileLib;
using ShareFileStandIn;
using user;
using Xunit;

namespace Enterprise.Tests
{
    // Runs the ShareFile stand-in (stubs/ShareFile) on a free port with the account test:alice:secret
    // and sends https://test.sharefile.com/ to it. (The module is registered here, not in an App.config:
    // in the test domain Mono drops the App.config once System.Web's HttpUtility has encoded a '/'.)
    public class ShareFileStandInFixture : IDisposable
    {
        readonly Process process;
        readonly string folder = Path.Combine(Path.GetTempPath(), "sharefile-" + Guid.NewGuid().ToString("N"));

        public ShareFileStandInFixture()
        {
            // Binding port 0 lets the system choose a free loopback port; the listener is stopped
            // before launch so the child process can bind that same port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            // The executable is expected beside the assembly that defines Redirect, found through
            // its CodeBase turned into a local path.
            string exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Redirect).Assembly.CodeBase).LocalPath), "ShareFileStandIn.exe");
            // The arguments are the listen URL, the data folder and the account that the tests
            // sign in with.
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {url} \"{folder}\" test:alice:secret")
            { UseShellExecute = false, RedirectStandardOutput = true });
            // The first output line serves as a startup handshake: if output ends before any line
            // arrives, construction throws and the class's tests cannot run.
            if (process.StandardOutput.ReadLine() == null) // "listening on ..."
                throw new InvalidOperationException("the ShareFile stand-in did not start");
            // From here on, every WebRequest to this prefix in the test domain goes to the local
            // URL.
            WebRequest.RegisterPrefix("https://test.sharefile.com/", new Redirect(url));
        }

        public void Dispose()
        {
            process.Kill();
            // The folder is removed only if the server process created it.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    public class ShareFileTests : IClassFixture<ShareFileStandInFixture>
    {
        // H2, the 004 example: sign in, make a folder, upload a file through the address and form
        // fields UploadFile hands out, list it, download it, rename both, remove both.
        [Fact]
        public void SignInFoldersUploadDownloadRenameRemove()
        {
            // The constructor signs in, so authtoken is set only when the credentials are
            // accepted.
            var share = new ShareFile("test", "alice", "secret");
            Assert.NotNull(share.authtoken);
            Assert.True(share.MkDir("reports").Success);
            Assert.True(share.MkDir("reports/2024").Success);

            UploadResult upload = share.UploadFile("reports/q1.txt");
            Assert.True(upload.Success);
            Assert.Equal("HTTPPOST", upload.NextStep);
            // Single throws if the named metadata entry is missing or repeated.
            string Field(string name) => upload.Meta.Single(m => m.Name == name).Value;
            byte[] data = Encoding.UTF8.GetBytes("first quarter");
            using (var client = new HttpClient())
            using (var form = new MultipartFormDataContent())
            {
                // The field name and file name come from the upload's metadata, so the post has
                // the shape the form action expects.
                form.Add(new ByteArrayContent(data), Field("x-glad-form-filefield"), Field("x-glad-form-filename"));
                Assert.True(client.PostAsync(Field("x-glad-form-action"), form).Result.IsSuccessStatusCode);
            }

            DirResult dir = share.Dir("reports");
            Assert.True(dir.Success);
            Assert.True(dir.Contents.Single(n => n.Key == "2024").IsFolder);
            FileNode file = dir.Contents.Single(n => n.Key == "q1.txt");
            Assert.Equal(data.Length, file.Size);
            // The listing entry carries the same file id that GetFileId reports.
            Assert.Equal(file.SPVendorData, share.GetFileId("reports/q1.txt").Context);

            DownloadResult download = share.DownloadFile("reports/q1.txt");
            Assert.True(download.Success);
            Assert.Equal(data, new WebClient().DownloadData(download.Url));

            string folderId = share.GetFolderId("reports").Context;
            Assert.True(share.RenameObject("reports/q1.txt", "q2.txt", false).Success);
            Assert.True(share.RenameObject("reports", "archive", true).Success);
            // Renaming keeps ids: the folder keeps its id, and the file keeps its id under the new
            // path.
            Assert.Equal(folderId, share.GetFolderId("archive").Context);
            Assert.Equal(file.SPVendorData, share.GetFileId("archive/q2.txt").Context);
            Assert.False(share.GetFolderId("reports").Success);

            Assert.True(share.RmDir("archive/q2.txt", false).Success);
            // After removal, a download reports FILE_NOT_FOUND in its "f" format.
            Assert.Equal(FAILED_REASON.FILE_NOT_FOUND.ToString("f"), share.DownloadFile("archive/q2.txt").Reason);
            Assert.True(share.RmDir("archive").Success);
            Assert.DoesNotContain(share.Dir("").Contents, n => n.Key == "archive");
        }

        // A wrong password leaves authtoken null, and every call made with it fails.
        [Fact]
        public void WrongPasswordGetsNoTokenAndCallsFail()
        {
            var share = new ShareFile("test", "alice", "wrong");
            Assert.Null(share.authtoken);
            Assert.False(share.MkDir("reports").Success);
            Assert.False(share.Dir("").Success);
            Assert.False(share.UploadFile("q1.txt").Success);
        }
    }
}
